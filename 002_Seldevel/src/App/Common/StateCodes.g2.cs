namespace App.Common
{
    using System;

    /// <summary>The selected range of a session's time window, as the trace graph renderer highlights it.</summary>
    public static class StateCodesRangeExtensions
    {
        /// <summary>The start of the selected range.</summary>
        public static DateTime GetRangeStart(this StateCodes state) => state.StartTimeForResync;

        /// <summary>The end of the selected range.</summary>
        public static DateTime GetRangeEnd(this StateCodes state) => state.EndTimeDisplay;
    }
}
