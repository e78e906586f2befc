using System;

namespace App.Common
{
    /// <summary>One label of a time axis: its text drawn from X, and its tick at X + TickOffset.</summary>
    public class TimeLabel
    {
        public DateTime Time { get; }

        private readonly string text;
        private readonly double x;
        private readonly double width;
        private readonly double tickOffset;

        public TimeLabel(DateTime time, string text, double x, double width, double tickOffset)
        {
            Time = time;
            this.text = text;
            this.x = x;
            this.width = width;
            this.tickOffset = tickOffset;
        }

        public string GetText() => text;

        public double GetX() => x;

        public double GetWidth() => width;

        public double GetTickOffset() => tickOffset;

        /// <summary>The text (GetText).</summary>
        public string A() => text;

        /// <summary>The x of the text (GetX).</summary>
        public double a() => x;

        /// <summary>The tick's offset from the text's x (GetTickOffset).</summary>
        public double B() => tickOffset;
    }
}
