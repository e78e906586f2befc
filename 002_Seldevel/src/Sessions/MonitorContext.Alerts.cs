using System;
using App.Common;

namespace Sessions
{
    // The names the alert actions (Seldevel.Alerts.Actions.SaveImage) use on a session: its
    // background-exception event (ErrorRaised) and its time window as a "time frame" of settable
    // properties over the Timeline (StateCodes).
    public abstract partial class MonitorContext
    {
        private TimeFrameView timeFrame;

        /// <summary>Same as <see cref="ErrorRaised"/>.</summary>
        public event Action<Exception> BackgroundException
        {
            add => ErrorRaised += value;
            remove => ErrorRaised -= value;
        }

        /// <summary>The session's time window as properties (over <see cref="Timeline"/>).</summary>
        public TimeFrameView TimeFrame => timeFrame ??= new TimeFrameView(Timeline);

        /// <summary>
        /// The time window of a session: the data range (<see cref="Start"/> to <see cref="LatestEnd"/>),
        /// the shown window's <see cref="End"/> and <see cref="Duration"/>, how far back from the latest
        /// data the window starts (<see cref="StartAgo"/>), and the longest window allowed
        /// (<see cref="MaxDuration"/>; zero for no limit).
        /// </summary>
        public class TimeFrameView
        {
            private readonly StateCodes timeline;
            private TimeSpan maxDuration;

            public TimeFrameView(StateCodes timeline)
            {
                this.timeline = timeline ?? throw new ArgumentNullException(nameof(timeline));
            }

            /// <summary>The earliest data of the session.</summary>
            public DateTime Start
            {
                get => timeline.GetEarliestTime();
                set => timeline.SetEarliestTime(value);
            }

            /// <summary>The latest data of the session.</summary>
            public DateTime LatestEnd
            {
                get => timeline.GetLatestTime();
                set => timeline.SetLatestTime(value);
            }

            /// <summary>The end of the shown window (the latest data while the window follows it).</summary>
            public DateTime End
            {
                get => timeline.GetWindowEnd();
                set => timeline.SetWindowEnd(value);
            }

            /// <summary>The length of the shown window, at most <see cref="MaxDuration"/> when that is set.</summary>
            public TimeSpan Duration
            {
                get => timeline.GetWindowDuration();
                set => timeline.SetWindowDuration(Clamp(value));
            }

            /// <summary>The longest window allowed; setting it shortens a longer window.</summary>
            public TimeSpan MaxDuration
            {
                get => maxDuration;
                set
                {
                    maxDuration = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                    if (maxDuration > TimeSpan.Zero && timeline.GetWindowDuration() > maxDuration)
                        timeline.SetWindowDuration(maxDuration);
                }
            }

            /// <summary>How long before the latest data the shown window starts.</summary>
            public TimeSpan StartAgo
            {
                get
                {
                    DateTime latest = timeline.GetLatestTime();
                    DateTime start = timeline.GetWindowStart();
                    return latest == DateTime.MinValue || start == DateTime.MinValue ? Duration : latest - start;
                }
                set
                {
                    // The window starts that long before the latest data: it ends at the latest data
                    // (a following window) and spans that long.
                    timeline.SetWindowDuration(Clamp(value));
                    if (!timeline.IsFollowing())
                        timeline.SetWindowEnd(timeline.GetLatestTime());
                }
            }

            private TimeSpan Clamp(TimeSpan value) => maxDuration > TimeSpan.Zero && value > maxDuration ? maxDuration : value;
        }
    }
}
