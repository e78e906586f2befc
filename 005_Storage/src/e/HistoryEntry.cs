using System;

namespace e
{
    public class HistoryEntry
    {
        public void SetId(int value) => id = value;

        int id;

        public void SetTimestamp(DateTime value) => timestamp = value;

        DateTime timestamp;

        public void SetText(string value) => text = value;

        string text;

        public void SetValue(int value) => this.value = value;

        int value;
    }
}
