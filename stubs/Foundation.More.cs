// Stand-in for macOS Foundation (the host, not available here), continued: attributes, notifications,
// collections, defaults, process and task, Apple events and scripts, the URL session handler.
// Values are kept in memory; NSTask runs a real process; there is no AppleScript host, so a script fails.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = false)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute()
        {
        }

        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute()
        {
        }

        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OutletAttribute : ExportAttribute
    {
        public OutletAttribute()
        {
        }

        public OutletAttribute(string name) : base(name)
        {
        }
    }

    public class NSException : Exception
    {
        public NSException(string name, string reason) : base(reason)
        {
            Name = name;
            Reason = reason;
        }

        public string Name { get; }
        public string Reason { get; }
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public NSRange(int start, int len) : this((nint)start, (nint)len)
        {
        }
    }

    public class NSNumber : NSObject, IComparable<NSNumber>
    {
        private readonly double value;

        private NSNumber(double value)
        {
            this.value = value;
        }

        public NSNumber(int value) : this((double)value)
        {
        }

        public NSNumber(double value, bool _) : this(value)
        {
        }

        public static NSNumber FromInt32(int value) => new NSNumber((double)value);
        public static NSNumber FromInt64(long value) => new NSNumber((double)value);
        public static NSNumber FromDouble(double value) => new NSNumber(value);
        public static NSNumber FromBoolean(bool value) => new NSNumber(value ? 1.0 : 0.0);
        public static NSNumber FromNInt(nint value) => new NSNumber((double)value);

        public int Int32Value => (int)value;
        public long Int64Value => (long)value;
        public nint NIntValue => (nint)value;
        public double DoubleValue => value;
        public bool BoolValue => value != 0;

        public int CompareTo(NSNumber other) => value.CompareTo(other?.value ?? double.NaN);
        public override bool Equals(object obj) => obj is NSNumber n && n.value.Equals(value);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static implicit operator NSNumber(int value) => FromInt32(value);
        public static implicit operator NSNumber(double value) => FromDouble(value);
        public static implicit operator NSNumber(bool value) => FromBoolean(value);
    }

    public partial class NSString
    {
        public NSString() : this(string.Empty)
        {
        }

        public static explicit operator NSString(string s) => s == null ? null : new NSString(s);

        public nint Length => ToString()?.Length ?? 0;

        public override bool Equals(object obj) => obj is NSString s && s.ToString() == ToString();
        public override int GetHashCode() => ToString()?.GetHashCode() ?? 0;

        public static bool operator ==(NSString a, NSString b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));
        public static bool operator !=(NSString a, NSString b) => !(a == b);

        // The path with symbolic links resolved (the path itself when it has none).
        public string ResolveSymlinksInPath()
        {
            var path = ToString();
            try
            {
                var info = new FileInfo(path);
                var target = info.Exists || Directory.Exists(path) ? info.ResolveLinkTarget(true) : null;
                return target?.FullName ?? Path.GetFullPath(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return path;
            }
        }
    }

    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        private readonly NSObject[] items;

        public NSArray() : this(Array.Empty<NSObject>())
        {
        }

        internal NSArray(IEnumerable<NSObject> items)
        {
            this.items = items.ToArray();
        }

        public nuint Count => (nuint)items.Length;

        public T GetItem<T>(nuint index) where T : NSObject => (T)items[(int)index];

        public T GetItem<T>(int index) where T : NSObject => (T)items[index];

        public static NSArray FromObjects(params NSObject[] items) => new NSArray(items);

        public static NSArray FromStrings(params string[] items) => new NSArray(items.Select(s => (NSObject)new NSString(s)));

        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : NSObject
        {
            var array = ObjCRuntime.Runtime.GetNSObject(handle) as NSArray;
            return array == null ? null : array.items.Cast<T>().ToArray();
        }

        public IEnumerator<NSObject> GetEnumerator() => ((IEnumerable<NSObject>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        protected readonly SortedSet<nuint> indexes = new SortedSet<nuint>();

        public NSIndexSet()
        {
        }

        public NSIndexSet(nuint index)
        {
            indexes.Add(index);
        }

        public NSIndexSet(nint index)
        {
            indexes.Add((nuint)index);
        }

        public NSIndexSet(int index)
        {
            indexes.Add((nuint)index);
        }

        public static NSIndexSet FromArray(int[] items) => FromValues(items.Select(i => (nuint)i));
        public static NSIndexSet FromArray(nint[] items) => FromValues(items.Select(i => (nuint)i));
        public static NSIndexSet FromArray(nuint[] items) => FromValues(items);
        public static NSIndexSet FromArray(uint[] items) => FromValues(items.Select(i => (nuint)i));

        public static NSIndexSet FromNSRange(NSRange range) => FromValues(Enumerable.Range((int)range.Location, (int)range.Length).Select(i => (nuint)i));

        private static NSIndexSet FromValues(IEnumerable<nuint> values)
        {
            var set = new NSIndexSet();
            foreach (var v in values)
                set.indexes.Add(v);
            return set;
        }

        public nuint Count => (nuint)indexes.Count;
        public nuint FirstIndex => indexes.Count == 0 ? nuint.MaxValue : indexes.Min;
        public nuint LastIndex => indexes.Count == 0 ? nuint.MaxValue : indexes.Max;

        public bool Contains(nuint index) => indexes.Contains(index);
        public bool Contains(nint index) => index >= 0 && indexes.Contains((nuint)index);
        public bool Contains(int index) => index >= 0 && indexes.Contains((nuint)index);

        public nuint[] ToArray() => indexes.ToArray();

        public T[] ToArray<T>() => indexes.Select(i => (T)Convert.ChangeType((ulong)i, typeof(T) == typeof(nint) ? typeof(long) : typeof(T) == typeof(nuint) ? typeof(ulong) : typeof(T))).ToArray();

        public IEnumerator<nuint> GetEnumerator() => indexes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => indexes.GetEnumerator();
    }

    public class NSMutableIndexSet : NSIndexSet
    {
        public void Add(nuint index) => indexes.Add(index);
        public void Remove(nuint index) => indexes.Remove(index);
        public void Clear() => indexes.Clear();
    }

    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        protected readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject>();

        public NSDictionary()
        {
        }

        internal NSDictionary(IEnumerable<KeyValuePair<NSObject, NSObject>> items)
        {
            foreach (var kv in items)
                entries[kv.Key] = kv.Value;
        }

        public nuint Count => (nuint)entries.Count;

        public NSObject[] Keys => entries.Keys.ToArray();
        public NSObject[] Values => entries.Values.ToArray();

        public virtual NSObject this[NSObject key]
        {
            get => key != null && entries.TryGetValue(key, out var v) ? v : null;
            set => throw new NotSupportedException("An NSDictionary can't be changed; use NSMutableDictionary.");
        }

        public virtual NSObject this[NSString key]
        {
            get => this[(NSObject)key];
            set => this[(NSObject)key] = value;
        }

        public virtual NSObject this[string key]
        {
            get => this[(NSObject)new NSString(key)];
            set => this[(NSObject)new NSString(key)] = value;
        }

        public bool ContainsKey(NSObject key) => key != null && entries.ContainsKey(key);

        public NSObject ObjectForKey(NSObject key) => this[key];

        public bool TryGetValue(NSObject key, out NSObject value) => entries.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => entries.GetEnumerator();
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary()
        {
        }

        public override NSObject this[NSObject key]
        {
            get => base[key];
            set
            {
                if (value == null)
                    entries.Remove(key);
                else
                    entries[key] = value;
            }
        }

        public void Add(NSObject key, NSObject value) => entries[key] = value;
        public void SetValueForKey(NSObject value, NSObject key) => this[key] = value;
        public void Remove(NSObject key) => entries.Remove(key);
        public void Clear() => entries.Clear();
    }

    public class NSNotification : NSObject
    {
        public NSNotification(NSString name, NSObject obj, NSDictionary userInfo = null)
        {
            Name = name;
            Object = obj;
            UserInfo = userInfo;
        }

        public NSString Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }
    }

    public class NSNotificationCenter : NSObject
    {
        private sealed class Observer : NSObject
        {
            public string Name;
            public NSObject Sender;
            public Action<NSNotification> Handler;
        }

        private readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        // Observes notifications of the name (all when null) from the object (any when null); the result removes it.
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
        {
            var observer = new Observer { Name = aName?.ToString(), Sender = fromObject, Handler = notify };
            lock (observers)
                observers.Add(observer);
            return observer;
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (observers)
                observers.Remove(observer as Observer);
        }

        public void RemoveObservers(IEnumerable<NSObject> keys)
        {
            foreach (var k in keys)
                RemoveObserver(k);
        }

        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(new NSNotification(new NSString(aName), anObject));

        public void PostNotification(NSNotification notification)
        {
            Observer[] matching;
            lock (observers)
            {
                matching = observers.Where(o => (o.Name == null || o.Name == notification.Name?.ToString())
                    && (o.Sender == null || ReferenceEquals(o.Sender, notification.Object))).ToArray();
            }
            foreach (var o in matching)
                o.Handler(notification);
        }
    }

    // Notifications between processes: none arrive from other processes here.
    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        private static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();

        public static NSDistributedNotificationCenter GetDefaultCenter() => defaultCenter;
    }

    public class NSUserDefaults : NSObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public string StringForKey(string defaultName)
        {
            lock (values)
                return values.TryGetValue(defaultName, out var v) ? v as string : null;
        }

        public bool BoolForKey(string defaultName)
        {
            lock (values)
                return values.TryGetValue(defaultName, out var v) && v is bool b && b;
        }

        public void SetString(string value, string defaultName)
        {
            lock (values)
                values[defaultName] = value;
        }

        public void SetBool(bool value, string defaultName)
        {
            lock (values)
                values[defaultName] = value;
        }

        public void RemoveObject(string defaultName)
        {
            lock (values)
                values.Remove(defaultName);
        }

        public bool Synchronize() => true;
    }

    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleDisplaySleepDisabled = 1UL << 40,
        IdleSystemSleepDisabled = 1UL << 20,
        SuddenTerminationDisabled = 1UL << 14,
        AutomaticTerminationDisabled = 1UL << 15,
        UserInitiated = 0x00FFFFFFUL | IdleSystemSleepDisabled,
        UserInitiatedAllowingIdleSystemSleep = UserInitiated & ~IdleSystemSleepDisabled,
        Background = 0x000000FFUL,
        LatencyCritical = 0xFF00000000UL,
    }

    public class NSProcessInfo : NSObject
    {
        private readonly HashSet<NSObject> activities = new HashSet<NSObject>();

        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public int ProcessIdentifier => Environment.ProcessId;

        public string ProcessName => Process.GetCurrentProcess().ProcessName;

        public string[] Arguments => Environment.GetCommandLineArgs();

        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

        // An activity keeps the system from idling; here it is only counted until it ends.
        public NSObject BeginActivity(NSActivityOptions options, string reason)
        {
            var token = new NSString(reason ?? string.Empty);
            lock (activities)
                activities.Add(token);
            return token;
        }

        public void EndActivity(NSObject activity)
        {
            lock (activities)
                activities.Remove(activity);
        }
    }

    // Runs a real process.
    public class NSTask : NSObject
    {
        private Process process;

        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; }
        public string CurrentDirectoryPath { get; set; }
        public NSDictionary Environment { get; set; }

        public bool IsRunning => process != null && !process.HasExited;
        public int ProcessIdentifier => process?.Id ?? 0;
        public int TerminationStatus => process != null && process.HasExited ? process.ExitCode : 0;

        public static NSTask LaunchFromPath(string path, string[] arguments)
        {
            var task = new NSTask { LaunchPath = path, Arguments = arguments };
            task.Launch();
            return task;
        }

        public void Launch()
        {
            if (process != null)
                throw new NSException("NSInvalidArgumentException", "task already launched");
            var info = new ProcessStartInfo(LaunchPath) { UseShellExecute = false };
            foreach (var a in Arguments ?? Array.Empty<string>())
                info.ArgumentList.Add(a);
            if (CurrentDirectoryPath != null)
                info.WorkingDirectory = CurrentDirectoryPath;
            if (Environment != null)
            {
                info.Environment.Clear();
                foreach (var kv in Environment)
                    info.Environment[kv.Key.ToString()] = kv.Value?.ToString();
            }
            try
            {
                process = Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new NSException("NSInvalidArgumentException", "launch path not accessible: " + e.Message);
            }
        }

        public void WaitUntilExit() => process?.WaitForExit();

        public void Terminate()
        {
            if (IsRunning)
                process.Kill(true);
        }
    }

    public enum NSSearchPathDirectory : ulong
    {
        ApplicationDirectory = 1,
        LibraryDirectory = 5,
        DocumentDirectory = 9,
        ApplicationSupportDirectory = 14,
        CachesDirectory = 13,
        DesktopDirectory = 12,
        DownloadsDirectory = 15,
    }

    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        None = 0,
        User = 1,
        Local = 2,
        Network = 4,
        System = 8,
        All = 0x0ffff,
    }

    // The macOS folders, placed in this machine's: the local domain under the application data folder
    // shared by all users, the user domain under the user's home.
    public static class NSSearchPath
    {
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
        {
            var list = new List<string>();
            if (domainMask.HasFlag(NSSearchPathDomain.User))
                list.Add(Place(directory, System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "~", expandTilde));
            if (domainMask.HasFlag(NSSearchPathDomain.Local))
                list.Add(Place(directory, System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), null, true));
            return list.Where(p => p != null).ToArray();
        }

        private static string Place(NSSearchPathDirectory directory, string root, string tilde, bool expand)
        {
            if (string.IsNullOrEmpty(root))
                root = Path.GetTempPath();
            var top = expand || tilde == null ? root : tilde;
            switch (directory)
            {
                case NSSearchPathDirectory.ApplicationDirectory: return Path.Combine(top, "Applications");
                case NSSearchPathDirectory.LibraryDirectory: return Path.Combine(top, "Library");
                case NSSearchPathDirectory.DocumentDirectory: return Path.Combine(top, "Documents");
                case NSSearchPathDirectory.ApplicationSupportDirectory: return Path.Combine(top, "Library", "Application Support");
                case NSSearchPathDirectory.CachesDirectory: return Path.Combine(top, "Library", "Caches");
                case NSSearchPathDirectory.DesktopDirectory: return Path.Combine(top, "Desktop");
                case NSSearchPathDirectory.DownloadsDirectory: return Path.Combine(top, "Downloads");
                default: return null;
            }
        }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    public delegate bool NSUrlSessionHandlerTrustOverrideCallback(NSUrlSessionHandler sender, Security.SecTrust trust);

    // An HTTP handler; a server certificate the platform refuses is put to TrustOverride, when set.
    public class NSUrlSessionHandler : HttpClientHandler
    {
        public NSUrlSessionHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
            {
                if (errors == System.Net.Security.SslPolicyErrors.None)
                    return true;
                var over = TrustOverride;
                return over != null && certificate != null && over(this, new Security.SecTrust(certificate, chain));
            };
        }

        public NSUrlSessionHandlerTrustOverrideCallback TrustOverride { get; set; }
    }

    public enum AEEventClass : uint
    {
        Internet = 0x4755524C,
        AppleEvent = 0x61657674,
    }

    public enum AEEventID : uint
    {
        GetUrl = 0x4755524C,
        OpenApplication = 0x6F617070,
    }

    public class NSAppleEventDescriptor : NSObject
    {
        private readonly Dictionary<uint, NSAppleEventDescriptor> parameters = new Dictionary<uint, NSAppleEventDescriptor>();

        public NSAppleEventDescriptor(AEEventClass eventClass, AEEventID eventID)
        {
            EventClass = eventClass;
            EventID = eventID;
        }

        private NSAppleEventDescriptor(string value)
        {
            StringValue = value;
        }

        public AEEventClass EventClass { get; }
        public AEEventID EventID { get; }
        public string StringValue { get; }

        public static NSAppleEventDescriptor FromString(string value) => new NSAppleEventDescriptor(value);

        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => parameters.TryGetValue(keyword, out var d) ? d : null;

        public void SetParamDescriptorforKeyword(NSAppleEventDescriptor descriptor, uint keyword) => parameters[keyword] = descriptor;
    }

    // Apple events come from other processes (a URL opened in the system); Dispatch hands one to the handler.
    public class NSAppleEventManager : NSObject
    {
        private readonly Dictionary<(AEEventClass, AEEventID), (NSObject Target, ObjCRuntime.Selector Selector)> handlers
            = new Dictionary<(AEEventClass, AEEventID), (NSObject, ObjCRuntime.Selector)>();

        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        public void SetEventHandler(NSObject handler, ObjCRuntime.Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
            lock (handlers)
                handlers[(eventClass, eventID)] = (handler, handleEventSelector);
        }

        public void RemoveEventHandler(AEEventClass eventClass, AEEventID eventID)
        {
            lock (handlers)
                handlers.Remove((eventClass, eventID));
        }

        // Sends the event to its handler on the main thread; false when none handles it.
        public bool Dispatch(NSAppleEventDescriptor appleEvent)
        {
            (NSObject Target, ObjCRuntime.Selector Selector) h;
            lock (handlers)
            {
                if (!handlers.TryGetValue((appleEvent.EventClass, appleEvent.EventID), out h))
                    return false;
            }
            var handled = false;
            MainLoop.Send(() => handled = h.Selector.TrySend(h.Target, out _, appleEvent, new NSAppleEventDescriptor(appleEvent.EventClass, appleEvent.EventID)));
            return handled;
        }
    }

    // There is no AppleScript host here: a script runs nothing and reports an error.
    public class NSAppleScript : NSObject
    {
        public NSAppleScript(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            var error = new NSMutableDictionary();
            error.Add(new NSString("NSAppleScriptErrorNumber"), NSNumber.FromInt32(-1750));
            errorInfo = error;
            return null;
        }
    }

    [Flags]
    public enum NSFileManagerItemReplacementOptions : ulong
    {
        None = 0,
        UsingNewMetadataOnly = 1,
        WithoutDeletingBackupItem = 2,
    }
}
