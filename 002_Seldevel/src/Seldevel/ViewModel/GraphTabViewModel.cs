using System;
using App.Common;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// The state of a session's time graphs as the window drives them (the trace window's
    /// <c>GraphState</c>, its base's <c>TraceConfiguration</c>): the session's time window
    /// (<see cref="StateCodes"/>, which this is) with how the focus period is chosen and the events
    /// the window redraws on. The obfuscated names the summary window calls are kept beside the readable ones.
    /// </summary>
    public class GraphTabViewModel : StateCodes
    {
        /// <summary>How the focus period (the part of the graph the grid's statistics cover) is chosen.</summary>
        public enum FocusMode
        {
            BestForCatchingProblems,
            Fit,
            Fixed
        }

        private FocusMode focusMode = FocusMode.BestForCatchingProblems;
        private TimeSpan focusPeriod;
        private Action focusChanged;
        private Action roundTripChanged;

        private StateCodes timeline => this;

        #region events

        public void AddFocusChanged(Action handler) => focusChanged += handler;

        public void RemoveFocusChanged(Action handler) => focusChanged -= handler;

        public void AddRoundTripChanged(Action handler) => roundTripChanged += handler;

        public void RemoveRoundTripChanged(Action handler) => roundTripChanged -= handler;

        /// <summary>The shown window moved or resized.</summary>
        public void AddRangeChanged(Action handler) => timeline.AddWindowChanged(handler);

        public void RemoveRangeChanged(Action handler) => timeline.RemoveWindowChanged(handler);

        /// <summary>The round-trip row's figures changed (new samples or a new focus).</summary>
        public void OnRoundTripChanged() => roundTripChanged?.Invoke();

        /// <summary>The round-trip row's value: the number of trace runs the graphs cover, in the user's number format.</summary>
        public string GetLatencyText(int processedRunCount) =>
            Math.Max(0, processedRunCount).ToString("N0", System.Globalization.CultureInfo.CurrentCulture);

        #endregion

        #region focus

        public FocusMode GetFocusMode() => focusMode;

        public new FocusMode a() => GetFocusMode();

        public void SetFocusMode(FocusMode mode)
        {
            if (focusMode == mode)
                return;
            focusMode = mode;
            focusChanged?.Invoke();
            OnRoundTripChanged();
        }

        public void a(FocusMode mode) => SetFocusMode(mode);

        /// <summary>The fixed focus period; with the other modes, the period the graph covers.</summary>
        public TimeSpan GetFocusPeriod() => focusMode == FocusMode.Fixed && focusPeriod > TimeSpan.Zero ? focusPeriod : GetGraphedPeriod();

        public TimeSpan G() => GetFocusPeriod();

        public void a(TimeSpan period) => ApplyFocusPeriod(period);

        public void SetFocusPeriod(TimeSpan period)
        {
            if (period <= TimeSpan.Zero || focusPeriod == period)
                return;
            focusPeriod = period;
            focusChanged?.Invoke();
            OnRoundTripChanged();
        }

        public void B(TimeSpan period) => SetFocusPeriod(period);

        /// <summary>Applies the focus period of the display settings: a positive period fixes it.</summary>
        public void ApplyFocusPeriod(TimeSpan period)
        {
            if (period > TimeSpan.Zero)
            {
                focusPeriod = period;
                SetFocusMode(FocusMode.Fixed);
            }
        }

        #endregion

        #region window

        /// <summary>The period the time graphs show.</summary>
        public TimeSpan GetGraphedPeriod() => timeline.GetWindowDuration();

        public TimeSpan E() => GetGraphedPeriod();

        public void SetViewWidth(TimeSpan width) => timeline.SetWindowDuration(width);

        
        /// <summary>Applies the graph period of the display settings.</summary>
        public void ApplyGraphPeriod(TimeSpan period) => SetViewWidth(period);

        /// <summary>The end of the shown window.</summary>
        public DateTime GetViewTime() => timeline.GetWindowEnd();

        public DateTime GetViewEnd() => timeline.GetWindowEnd();

        public DateTime GetViewStart() => timeline.GetWindowStart();

        /// <summary>The first sample the session holds (<see cref="DateTime.MinValue"/> if none).</summary>
        public DateTime GetDataStart() => timeline.GetEarliestTime();

        /// <summary>The newest sample the session holds (<see cref="DateTime.MinValue"/> if none).</summary>
        public DateTime GetDataEnd() => timeline.GetLatestTime();

        public bool IsFollowingNow() => timeline.IsFollowing();

        public void SetFollowingNow(bool following) => timeline.SetFollowing(following);

        /// <summary>Moves a window that doesn't follow to end at <paramref name="end"/>.</summary>
        public void SetViewTime(DateTime end) => timeline.SetWindowEnd(end);

        /// <summary>Back to the start state: following the newest data, the default focus, no data range.</summary>
        public void Reset()
        {
            focusPeriod = TimeSpan.Zero;
            timeline.SetEarliestTime(DateTime.MinValue);
            timeline.SetLatestTime(DateTime.MinValue);
            timeline.SetEarliestTime(DateTime.MinValue);
            timeline.SetFollowing(true);
            SetFocusMode(FocusMode.BestForCatchingProblems);
            focusChanged?.Invoke();
        }

        #endregion
    }
}
