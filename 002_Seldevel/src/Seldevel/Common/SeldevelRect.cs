namespace Seldevel.Common
{
    /// <summary>A window's frame as the workspace layout stores it.</summary>
    public class SeldevelRect
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public SeldevelRect()
        {
        }

        public SeldevelRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
