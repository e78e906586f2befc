using System;
using App.Strings;
using Seldevel.Settings;

namespace App.Common
{
    /// <summary>
    /// The time window of a session's graphs and grid: the data range the session holds (earliest to
    /// latest sample), the window shown (its end and its duration, the <see cref="HostOptions"/> the
    /// host graphs read), whether the window follows the newest data, and the freeze state of the
    /// view. The obfuscated names the engine calls are kept beside the readable ones.
    /// </summary>
    public class StateCodes : HostOptions
    {
        /// <summary>The freeze state of the view; the default is "not set yet".</summary>
        public enum ControllerState
        {
            None,
            Active,
            Unfrozen,
            UnfrozenAlarm,
            FrozenAlarm,
            Of = Active,
            OG = Unfrozen,
            OH = UnfrozenAlarm,
            Og = FrozenAlarm
        }

        private readonly object gate = new object();
        private ControllerState state;
        private bool following = true;
        private DateTime earliest = DateTime.MinValue;
        private DateTime latest = DateTime.MinValue;

        private Action windowChanged;
        private Action refreshRequested;
        private Action followingChanged;

        public StateCodes()
        {
            HistoryStoredSpan = TimeSpan.FromMinutes(10);
        }

        #region events

        public void AddWindowChanged(Action handler) { lock (gate) windowChanged += handler; }

        public void RemoveWindowChanged(Action handler) { lock (gate) windowChanged -= handler; }

        public void AddRefreshRequested(Action handler) { lock (gate) refreshRequested += handler; }

        public void RemoveRefreshRequested(Action handler) { lock (gate) refreshRequested -= handler; }

        public void AddFollowingChanged(Action handler) { lock (gate) followingChanged += handler; }

        public void RemoveFollowingChanged(Action handler) { lock (gate) followingChanged -= handler; }

        /// <summary>Range changed (the window moved or resized).</summary>
        public void E(Action handler) => AddWindowChanged(handler);

        public void e(Action handler) => RemoveWindowChanged(handler);

        private void Raise(Action handler) => handler?.Invoke();

        /// <summary>Asks the views to read the window's data again.</summary>
        public void RequestRefresh() => Raise(refreshRequested);

        #endregion

        #region state and following

        public ControllerState GetState() => state;

        public ControllerState GetControllerState() => state;

        public ControllerState a() => state;

        public void SetState(ControllerState value)
        {
            if (state == value)
                return;
            state = value;
            Raise(refreshRequested);
        }

        public void a(ControllerState value) => SetState(value);

        public bool IsFollowing() => following;

        public bool D() => following;

        /// <summary>Follows the newest data (the window ends at the latest sample) or stays where it is.</summary>
        public void SetFollowing(bool value)
        {
            if (following == value)
                return;
            if (!value)
                EndTimeDisplay = GetWindowEnd();
            following = value;
            GraphTimeSelectionMode = value ? SyncMode.RelativeToNow : SyncMode.Exact;
            Raise(followingChanged);
            Raise(windowChanged);
        }

        public void A(bool value) => SetFollowing(value);

        /// <summary>Live: the window follows new data and the view isn't frozen.</summary>
        public bool IsRealTime() => following && (state == ControllerState.None || state == ControllerState.Active || state == ControllerState.Unfrozen);

        public bool A() => IsRealTime();

        #endregion

        #region data range

        public DateTime GetEarliestTime() => earliest;

        public DateTime c() => earliest;

        public void SetEarliestTime(DateTime value) => earliest = value;

        public void a(DateTime value) => SetEarliestTime(value);

        public DateTime GetLatestTime() => latest;

        public DateTime C() => latest;

        /// <summary>The newest data; a following window moves with it.</summary>
        public void SetLatestTime(DateTime value)
        {
            if (latest == value)
                return;
            latest = value;
            if (earliest == DateTime.MinValue || earliest > value)
                earliest = value;
            if (following)
                Raise(windowChanged);
        }

        public void A(DateTime value) => SetLatestTime(value);

        #endregion

        #region window

        public TimeSpan GetWindowDuration() => HistoryStoredSpan;

        public TimeSpan h() => HistoryStoredSpan;

        public void SetWindowDuration(TimeSpan value)
        {
            if (value <= TimeSpan.Zero || value == HistoryStoredSpan)
                return;
            HistoryStoredSpan = value;
            Raise(windowChanged);
        }

        public void A(TimeSpan value) => SetWindowDuration(value);

        /// <summary>Places a window that doesn't follow: it ends at <paramref name="value"/>.</summary>
        public void SetWindowEnd(DateTime value)
        {
            if (EndTimeDisplay == value)
                return;
            EndTimeDisplay = value;
            FinalQueryLimit = value;
            if (!following)
                Raise(windowChanged);
        }

        public void B(DateTime value) => SetWindowEnd(value);

        /// <summary>The end of the window: the latest data while following, else where it was placed.</summary>
        public DateTime GetWindowEnd()
        {
            if (following || EndTimeDisplay == DateTime.MinValue || EndTimeDisplay == DateTime.MaxValue)
                return latest == DateTime.MinValue ? global::Utils.Clock.UtcNow : latest;
            return EndTimeDisplay;
        }

        public DateTime F() => GetWindowEnd();

        public DateTime GetEnd() => GetWindowEnd();

        public DateTime GetWindowStart()
        {
            var end = GetWindowEnd();
            return end - DateTime.MinValue < HistoryStoredSpan ? DateTime.MinValue : end - HistoryStoredSpan;
        }

        public DateTime g() => GetWindowStart();

        public DateTime GetStart() => GetWindowStart();

        /// <summary>A time of the window as the grid shows it (local time).</summary>
        public string FormatTime(DateTime time) => time.ToLocalTime().ToString(StringTable.GetString60());

        #endregion
    }
}
