using System;
using System.Collections.Generic;

namespace App.Common
{
    /// <summary>
    /// The time axis of a time graph: labels at round times across the window, as many as fit without overlapping.
    /// </summary>
    public class TimeScale
    {
        private static readonly TimeSpan[] Steps =
        {
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2),
            TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(3), TimeSpan.FromHours(6),
            TimeSpan.FromHours(12), TimeSpan.FromDays(1), TimeSpan.FromDays(2), TimeSpan.FromDays(7)
        };

        /// <summary>Room (pixels) left between two labels.</summary>
        private const double LabelGap = 12.0;

        public DateTime Start { get; }

        public DateTime End { get; }

        public TimeScale(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        /// <summary>The text of a label for a time, precise enough for the step between labels.</summary>
        public static string FormatLabel(DateTime utcTime, TimeSpan step)
        {
            DateTime local = utcTime.ToLocalTime();
            if (step >= TimeSpan.FromDays(1))
            {
                return local.ToShortDateString();
            }
            if (step < TimeSpan.FromMinutes(1))
            {
                return local.ToLongTimeString();
            }
            return local.ToShortTimeString();
        }

        /// <summary>
        /// The labels for a graph of the given width: each at a whole multiple of the step, centred on its tick,
        /// the step the smallest at which the widest label fits.
        /// </summary>
        public TimeLabel[] BuildLabels(Func<string, double> measure, int width)
        {
            var labels = new List<TimeLabel>();
            TimeSpan span = End - Start;
            if (width <= 0 || span <= TimeSpan.Zero || measure == null)
            {
                return labels.ToArray();
            }
            double pixelsPerTick = width / (double)span.Ticks;
            TimeSpan step = Steps[Steps.Length - 1];
            foreach (TimeSpan candidate in Steps)
            {
                double room = candidate.Ticks * pixelsPerTick;
                double widest = measure(FormatLabel(End, candidate));
                if (widest + LabelGap <= room)
                {
                    step = candidate;
                    break;
                }
            }
            long offset = (long)(DateTime.Now - DateTime.UtcNow).Ticks;
            long localStart = Start.Ticks + offset;
            long first = (localStart / step.Ticks + 1) * step.Ticks - offset;
            for (long t = first; t < End.Ticks; t += step.Ticks)
            {
                var time = new DateTime(t, DateTimeKind.Utc);
                string text = FormatLabel(time, step);
                double textWidth = measure(text);
                double tickX = (t - Start.Ticks) * pixelsPerTick;
                double x = tickX - textWidth / 2.0;
                if (x < 0 || x + textWidth > width)
                {
                    continue;
                }
                labels.Add(new TimeLabel(time, text, x, textWidth, textWidth / 2.0));
            }
            return labels.ToArray();
        }

        /// <summary>The labels (BuildLabels).</summary>
        public TimeLabel[] A(Func<string, double> measure, int width) => BuildLabels(measure, width);
    }
}
