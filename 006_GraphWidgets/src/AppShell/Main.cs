using AppKit;

namespace AppShell
{
    // The start: initialises the application, hands it the AppDelegate and runs it until it is terminated.
    public static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}
