// Stand-in for macOS AppKit (the host, not available here): the enumerations and flags the code uses,
// with the host's values.
using System;

namespace AppKit
{
    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0,
        Titled = 1 << 0,
        Closable = 1 << 1,
        Miniaturizable = 1 << 2,
        Resizable = 1 << 3,
        Utility = 1 << 4,
        DocModal = 1 << 6,
        NonactivatingPanel = 1 << 7,
        TexturedBackground = 1 << 8,
        UnifiedTitleAndToolbar = 1 << 12,
        Hud = 1 << 13,
        FullScreenWindow = 1 << 14,
        FullSizeContentView = 1 << 15,
    }

    public enum NSBackingStore : ulong
    {
        Retained = 0,
        Nonretained = 1,
        Buffered = 2,
    }

    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        Default = 0,
        CanJoinAllSpaces = 1 << 0,
        MoveToActiveSpace = 1 << 1,
        Managed = 1 << 2,
        Transient = 1 << 3,
        Stationary = 1 << 4,
        ParticipatesInCycle = 1 << 5,
        IgnoresCycle = 1 << 6,
        FullScreenPrimary = 1 << 7,
        FullScreenAuxiliary = 1 << 8,
        FullScreenNone = 1 << 9,
    }

    [Flags]
    public enum NSWindowOcclusionState : ulong
    {
        Visible = 1 << 1,
    }

    public enum NSWindowTitleVisibility : long
    {
        Visible = 0,
        Hidden = 1,
    }

    public enum NSWindowButton : ulong
    {
        CloseButton = 0,
        MiniaturizeButton = 1,
        ZoomButton = 2,
    }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        NotSizable = 0,
        MinXMargin = 1,
        WidthSizable = 2,
        MaxXMargin = 4,
        MinYMargin = 8,
        HeightSizable = 16,
        MaxYMargin = 32,
    }

    public enum NSApplicationTerminateReply : ulong
    {
        Cancel = 0,
        Now = 1,
        Later = 2,
    }

    public enum NSApplicationActivationPolicy : long
    {
        Regular = 0,
        Accessory = 1,
        Prohibited = 2,
    }

    [Flags]
    public enum NSApplicationActivationOptions : ulong
    {
        Default = 0,
        ActivateAllWindows = 1,
        ActivateIgnoringOtherWindows = 2,
    }

    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2,
    }

    public enum NSAlertButtonReturn : long
    {
        First = 1000,
        Second = 1001,
        Third = 1002,
    }

    public enum NSAlertType : int
    {
        ErrorReturn = -2,
        OtherReturn = -1,
        AlternateReturn = 0,
        DefaultReturn = 1,
    }

    public enum NSModalResponse : long
    {
        Abort = -1001,
        Stop = -1000,
        Continue = -1002,
        Cancel = 0,
        OK = 1,
    }

    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1,
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1,
        RegularSquare = 2,
        Disclosure = 5,
        ShadowlessSquare = 6,
        Circular = 7,
        TexturedSquare = 8,
        HelpButton = 9,
        SmallSquare = 10,
        TexturedRounded = 11,
        RoundRect = 12,
        Recessed = 13,
        RoundedDisclosure = 14,
        Inline = 15,
    }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0,
        PushOnPushOff = 1,
        Toggle = 2,
        Switch = 3,
        Radio = 4,
        MomentaryChange = 5,
        OnOff = 6,
        MomentaryPushIn = 7,
    }

    public enum NSImageScale : ulong
    {
        ProportionallyDown = 0,
        AxesIndependently = 1,
        None = 2,
        ProportionallyUpOrDown = 3,
    }

    public enum NSImagePosition : ulong
    {
        NoImage = 0,
        ImageOnly = 1,
        ImageLeft = 2,
        ImageRight = 3,
        ImageBelow = 4,
        ImageAbove = 5,
        ImageOverlaps = 6,
    }

    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justified = 3,
        Natural = 4,
    }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0,
        CharWrapping = 1,
        Clipping = 2,
        TruncatingHead = 3,
        TruncatingTail = 4,
        TruncatingMiddle = 5,
    }

    public enum NSBorderType : ulong
    {
        NoBorder = 0,
        LineBorder = 1,
        BezelBorder = 2,
        GrooveBorder = 3,
    }

    public enum NSSplitViewDividerStyle : long
    {
        Thick = 1,
        Thin = 2,
        PaneSplitter = 3,
    }

    public enum NSSliderType : ulong
    {
        Linear = 0,
        Circular = 1,
    }

    public enum NSProgressIndicatorStyle : ulong
    {
        Bar = 0,
        Spinning = 1,
    }

    [Flags]
    public enum NSTableViewGridStyle : ulong
    {
        None = 0,
        SolidVerticalLine = 1 << 0,
        SolidHorizontalLine = 1 << 1,
        DashedHorizontalGridLine = 1 << 3,
    }

    public enum NSTableViewSelectionHighlightStyle : long
    {
        None = -1,
        Regular = 0,
        SourceList = 1,
    }

    public enum NSTableViewColumnAutoresizingStyle : ulong
    {
        None = 0,
        Uniform = 1,
        Sequential = 2,
        ReverseSequential = 3,
        LastColumnOnly = 4,
        FirstColumnOnly = 5,
    }

    [Flags]
    public enum NSTableViewAnimation : ulong
    {
        None = 0,
        Fade = 1,
        Gap = 2,
        SlideUp = 0x10,
        SlideDown = 0x20,
        SlideLeft = 0x30,
        SlideRight = 0x40,
    }

    [Flags]
    public enum NSTableColumnResizing : ulong
    {
        None = 0,
        Autoresizing = 1,
        UserResizingMask = 2,
    }

    [Flags]
    public enum NSDragOperation : ulong
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Generic = 4,
        Private = 8,
        Move = 16,
        Delete = 32,
        All = ulong.MaxValue,
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16,
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20,
        NumericPadKeyMask = 1 << 21,
        HelpKeyMask = 1 << 22,
        FunctionKeyMask = 1 << 23,
        DeviceIndependentModifierFlagsMask = 0xffff0000,
    }

    public enum NSEventType : ulong
    {
        LeftMouseDown = 1,
        LeftMouseUp = 2,
        RightMouseDown = 3,
        RightMouseUp = 4,
        MouseMoved = 5,
        LeftMouseDragged = 6,
        KeyDown = 10,
        KeyUp = 11,
        FlagsChanged = 12,
        ScrollWheel = 22,
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1UL << 1,
        LeftMouseUp = 1UL << 2,
        RightMouseDown = 1UL << 3,
        RightMouseUp = 1UL << 4,
        MouseMoved = 1UL << 5,
        KeyDown = 1UL << 10,
        KeyUp = 1UL << 11,
        FlagsChanged = 1UL << 12,
        ScrollWheel = 1UL << 22,
        AnyEvent = ulong.MaxValue,
    }

    [Flags]
    public enum NSFontTraitMask : ulong
    {
        Italic = 1,
        Bold = 2,
        Unbold = 4,
        NonStandardCharacterSet = 8,
        Narrow = 0x10,
        Expanded = 0x20,
        Condensed = 0x40,
        SmallCaps = 0x80,
        Poster = 0x100,
        Compressed = 0x200,
        FixedPitch = 0x400,
        Unitalic = 0x1000000,
    }

    public enum NSBitmapImageFileType : ulong
    {
        Tiff = 0,
        Bmp = 1,
        Gif = 2,
        Jpeg = 3,
        Png = 4,
        Jpeg2000 = 5,
    }

    [Flags]
    public enum NSBitmapFormat : ulong
    {
        AlphaFirst = 1,
        AlphaNonpremultiplied = 2,
        FloatingPointSamples = 4,
    }

    public enum NSStatusItemLength
    {
        Variable = -1,
        Square = -2,
    }

    public enum NSFocusRingType : ulong
    {
        Default = 0,
        None = 1,
        Exterior = 2,
    }

    public enum NSSelectionAffinity : ulong
    {
        Upstream = 0,
        Downstream = 1,
    }

    public enum NSUserInterfaceLayoutOrientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum NSLayoutAttribute : long
    {
        NoAttribute = 0,
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4,
        Leading = 5,
        Trailing = 6,
        Width = 7,
        Height = 8,
        CenterX = 9,
        CenterY = 10,
    }

    public enum NSControlSize : ulong
    {
        Regular = 0,
        Small = 1,
        Mini = 2,
        Large = 3,
    }

    public enum NSTextFieldBezelStyle : ulong
    {
        Square = 0,
        Rounded = 1,
    }
}
