// Stand-in for macOS CoreAnimation (the host, not available here): the called members only.
// A layer keeps its properties; rendering draws nothing.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    public class CALayer : NSObject
    {
        public CGRect Frame { get; set; }
        public CGRect Bounds { get; set; }
        public CGColor BackgroundColor { get; set; }
        public CGColor BorderColor { get; set; }
        public nfloat BorderWidth { get; set; }
        public nfloat CornerRadius { get; set; }
        public float Opacity { get; set; } = 1;
        public bool MasksToBounds { get; set; }
        public bool Hidden { get; set; }
        public nfloat ContentsScale { get; set; } = 1;
        public NSObject Contents { get; set; }

        public void RenderInContext(CGContext ctx) { }
        public void SetNeedsDisplay() { }
        public void AddSublayer(CALayer layer) { }
        public void RemoveFromSuperLayer() { }
    }

    public class CAMediaTimingFunction : NSObject
    {
        private CAMediaTimingFunction(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static CAMediaTimingFunction FromName(NSString name) => new CAMediaTimingFunction(name?.ToString());
    }

    public static class CAMediaTimingFunctionName
    {
        public static NSString Linear { get; } = new NSString("linear");
        public static NSString EaseIn { get; } = new NSString("easeIn");
        public static NSString EaseOut { get; } = new NSString("easeOut");
        public static NSString EaseInEaseOut { get; } = new NSString("easeInEaseOut");
        public static NSString Default { get; } = new NSString("default");
    }

    public static class CATransaction
    {
        public static bool DisableActions { get; set; }
        public static double AnimationDuration { get; set; }
        public static void Begin() { }
        public static void Commit() { }
        public static void Flush() { }
    }
}
