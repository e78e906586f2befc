using System;

namespace e
{
    /// <summary>
    /// A comment read from an imported session file: a comment of the trace (<see cref="Collector.CommentRecord"/>)
    /// under the names the importer uses.
    /// </summary>
    public class HistoryEntry : Collector.CommentRecord
    {
        public void SetId(int value) => SetCommentId(value);

        public void SetTimestamp(DateTime value) => SetDateTime(value);

        /// <summary>The id the comment had in the file it came from.</summary>
        public void SetValue(int value) => SetObjectId(value);
    }
}
