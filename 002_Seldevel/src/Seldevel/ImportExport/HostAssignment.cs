namespace Seldevel.ImportExport
{
    /// <summary>A comment of a trace file: the sample position it belongs to and its text.</summary>
    public class HostAssignment
    {
        private int index;
        private int textLength;
        private string text = string.Empty;

        public void SetIndex(int value) { index = value; }

        public void SetText(string value)
        {
            text = value ?? string.Empty;
            textLength = text.Length;
        }

        public int Index() { return index; }
        public int TextLength() { return textLength; }
        public string Text() { return text; }

        // The reader's names.
        public void a(int value) { SetIndex(value); }
        public int a() { return index; }
        public void A(int value) { textLength = value; }
        public void A(string value) { text = value ?? string.Empty; }
        public string A() { return text; }
    }
}
