using AppKit;

namespace AppShell
{
    /// <summary>The start: initialise the application, hand it the AppDelegate and run it until terminated.</summary>
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}
