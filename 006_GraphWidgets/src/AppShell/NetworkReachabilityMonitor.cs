/*
 * Watches the macOS dynamic configuration store for changes to six network-service entity keys and
 * turns each native notification into a managed NetworkChanged event. The constructor builds
 * everything in order: a native callback, the store, the six keys, a pattern array registered with
 * the store, a run loop source, and its attachment to the main run loop. When the store reports a
 * change, the callback reaches StateChanged, which raises the event for handlers added through
 * AddChangedHandler. Dispose or the finalizer detaches the source and releases the store and
 * source, at most once.
 */
using System;
using System.Runtime.InteropServices;
using App.StringTables;

namespace AppShell
{
    public class NetworkReachabilityMonitor : IDisposable
    {
        /// <summary>
        /// Kept private so subscribers go through AddChangedHandler and RemoveChangedHandler; it is
        /// raised with a null sender.
        /// </summary>
        private event EventHandler<EventArgs> NetworkChanged;

        /// <summary>
        /// Per-entity keys built in the constructor; they are released once registered, so they
        /// only hold live references during construction.
        /// </summary>
        private IntPtr ScDynamicStoreKey1 = IntPtr.Zero;
        private IntPtr ScDynamicStoreKey2 = IntPtr.Zero;
        private IntPtr ScDynamicStoreKey3 = IntPtr.Zero;
        private IntPtr ScDynamicStoreKey4 = IntPtr.Zero;
        private IntPtr ScDynamicStoreKey5 = IntPtr.Zero;
        private IntPtr ScDynamicStoreKey6 = IntPtr.Zero;
        private IntPtr cfArrayOfKeys = IntPtr.Zero;
        /// <summary>
        /// Run loop mode read from a bundle data symbol during construction; the same value must be
        /// passed when the source is removed.
        /// </summary>
        private IntPtr CFRunLoopCommonModes = IntPtr.Zero;

        /// <summary>
        /// The store and its run loop source are the only native objects kept past construction,
        /// and RemoveRunLoopSource releases them.
        /// </summary>
        private IntPtr scDynamicStore = IntPtr.Zero;
        private IntPtr runLoopSrc = IntPtr.Zero;
        /// <summary>
        /// Despite the name, this holds the main run loop; a nonzero value marks that teardown is
        /// still pending.
        /// </summary>
        private IntPtr runLoopGetCurrent = IntPtr.Zero;

        /// <summary>
        /// Holding the delegate in a field keeps it reachable, so the function pointer handed to
        /// native code stays valid for the object's lifetime.
        /// </summary>
        private NativeChangeCallback ce = null;
        private IntPtr callbackPointer = IntPtr.Zero;

        private NativeHandles Context;

        /// <summary>
        /// CFStrings built once per instance from the string cache, used as the store name and as
        /// the domain, service and entity parts of the keys; this class does not release them.
        /// </summary>
        private IntPtr SCDynamicStoreDynamicStoreNameRef = __CFStringMakeConstantString(StringCache.DynamicStoreName());
        private IntPtr SCDynamicStoreKeyDomainState = __CFStringMakeConstantString(StringCache.DynamicStoreDomain());
        private IntPtr SCDynamicStoreKeyServiceNameRef = __CFStringMakeConstantString(StringCache.DynamicStoreServiceId());
        private IntPtr SCDynamicStoreKeyEntity1 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity1());
        private IntPtr SCDynamicStoreKeyEntity2 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity2());
        private IntPtr SCDynamicStoreKeyEntity3 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity3());
        private IntPtr SCDynamicStoreKeyEntity4 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity4());
        private IntPtr SCDynamicStoreKeyEntity5 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity5());
        private IntPtr SCDynamicStoreKeyEntity6 = __CFStringMakeConstantString(StringCache.DynamicStoreEntity6());
        private IntPtr cfStringToCheckFor = __CFStringMakeConstantString("kCNNetworkInfoKeySSID");
        private IntPtr cfBundle = __CFStringMakeConstantString("com.apple.CorePlatform");

        public NetworkReachabilityMonitor()
        {
            Ctor();
        }

        /// <summary>
        /// Runs the same teardown as Dispose; the guard in RemoveRunLoopSource turns the second
        /// call into a no-op, which matters because Dispose does not suppress finalization.
        /// </summary>
        ~NetworkReachabilityMonitor() => ReleaseResources(false);

        public void AddChangedHandler(EventHandler<EventArgs> handler)
        {
            NetworkChanged += handler;
        }

        public void RemoveChangedHandler(EventHandler<EventArgs> handler)
        {
            NetworkChanged -= handler;
        }

        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/Versions/Current/SystemConfiguration")]
        extern static IntPtr SCDynamicStoreCreate(IntPtr allocator, IntPtr name, IntPtr callout, NativeHandles context);

        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/Versions/Current/SystemConfiguration")]
        extern static IntPtr SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr allocate, IntPtr domainKey, IntPtr serviceID, IntPtr entity);

        /// <summary>
        /// Sets the notification keys.
        /// </summary>
        /// <returns><c>true</c>, if notification keys was set, <c>false</c> otherwise.</returns>
        /// <param name="store">Store.</param>
        /// <param name="keys">Keys.</param>
        /// <param name="patterns">Patterns.</param>
        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/Versions/Current/SystemConfiguration")]
        extern static bool SCDynamicStoreSetNotificationKeys(IntPtr store, IntPtr keys, IntPtr patterns);

        /// <summary>
        /// Creates run loop source for store
        /// </summary>
        /// <returns>The run loop source.</returns>
        /// <param name="allocate">Allocate.</param>
        /// <param name="store">Store.</param>
        /// <param name="order">Order.</param>
        /// <seealso cref="https://developer.apple.com/reference/systemconfiguration/1516258-scdynamicstorecreaterunloopsourc"/>
        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/Versions/Current/SystemConfiguration")]
        extern static IntPtr SCDynamicStoreCreateRunLoopSource(IntPtr allocate, IntPtr store, int order);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/Current/ApplicationServices")]
        extern static IntPtr __CFStringMakeConstantString(string sysconfiguration);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int capacity, IntPtr callbacks);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static IntPtr CFRunLoopGetMain();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static void CFRunLoopAddSource(IntPtr rl, IntPtr source, IntPtr mode);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static void CFRunLoopRemoveSource(IntPtr rl, IntPtr source, IntPtr mode);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static IntPtr CFBundleGetBundleWithIdentifier(IntPtr bundleID);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static IntPtr CFBundleGetDataPointerForName(IntPtr bundle, IntPtr symbolName);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/Current/CoreFoundation")]
        extern static void CFRelease(IntPtr x);

        void Ctor()
        {
            try
            {
                // The delegate is created first because the store needs its pointer as the callout
                // at creation time.
                ce = new NativeChangeCallback(StateChanged);
                callbackPointer = Marshal.GetFunctionPointerForDelegate<NativeChangeCallback>(ce);
                Context = default(NativeHandles);
                scDynamicStore = SCDynamicStoreCreate(IntPtr.Zero, SCDynamicStoreDynamicStoreNameRef,
                    callbackPointer, Context);
                // Each failure check throws into the catch below, which releases whatever was
                // created up to that point.
                if (scDynamicStore == IntPtr.Zero)
                    throw new ApplicationException("Creation of SystemDynamicStore failed.");

                // Each key combines the state domain, the service identifier and one entity; all
                // six must be nonzero before the array is built.
                ScDynamicStoreKey1 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity1);
                ScDynamicStoreKey2 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity2);
                ScDynamicStoreKey3 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity3);
                ScDynamicStoreKey4 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity4);
                ScDynamicStoreKey5 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity5);
                ScDynamicStoreKey6 = SCDynamicStoreKeyCreateNetworkServiceEntity(IntPtr.Zero,
                   SCDynamicStoreKeyDomainState,
                   SCDynamicStoreKeyServiceNameRef,
                   SCDynamicStoreKeyEntity6);

                if (ScDynamicStoreKey1 == IntPtr.Zero || ScDynamicStoreKey2 == IntPtr.Zero || ScDynamicStoreKey3 == IntPtr.Zero ||
                    ScDynamicStoreKey4 == IntPtr.Zero || ScDynamicStoreKey5 == IntPtr.Zero || ScDynamicStoreKey6 == IntPtr.Zero)
                {
                    throw new ApplicationException("SCDynamicStoreKeyCreateNetworkServiceEntity returned bad value(s), exiting.");
                }

                // The count argument must match the six entries in the array.
                cfArrayOfKeys = CFArrayCreate(IntPtr.Zero, new IntPtr[] { ScDynamicStoreKey1, ScDynamicStoreKey2,
                    ScDynamicStoreKey3, ScDynamicStoreKey4, ScDynamicStoreKey5, ScDynamicStoreKey6 }, 6, IntPtr.Zero);

                if (cfArrayOfKeys == IntPtr.Zero)
                {
                    throw new ApplicationException("Failed to create array of keys and patterns, exiting.");
                }

                // The array goes in the patterns argument with no plain keys, so the store matches
                // each entry as a pattern against changed keys.
                bool stat = SCDynamicStoreSetNotificationKeys(scDynamicStore, IntPtr.Zero, cfArrayOfKeys);
                if (stat == false)
                {
                    throw new ApplicationException("SetNotificationKeys failed.");
                }

                runLoopSrc = SCDynamicStoreCreateRunLoopSource(IntPtr.Zero, scDynamicStore, 0);
                if (runLoopSrc == IntPtr.Zero)
                {
                    throw new ApplicationException("Failed to create run loop source, exiting.");
                }

                // Notifications are delivered through the main run loop, so handlers run on the
                // main thread.
                runLoopGetCurrent = CFRunLoopGetMain();
                if (runLoopGetCurrent == IntPtr.Zero)
                {
                    throw new ApplicationException("Failed to get main run loop, exiting.");
                }

                // Finds a bundle by identifier, then a named data symbol inside it; the returned
                // address holds the mode value, so it is dereferenced once before use.
                IntPtr bundleReference = CFBundleGetBundleWithIdentifier(cfBundle);
                IntPtr dataPointer = CFBundleGetDataPointerForName(bundleReference,     // NOTE: this is a "pointer to pointer"
                    cfStringToCheckFor);
                unsafe
                {
                    CFRunLoopCommonModes = *((IntPtr*)(void*)dataPointer);    // *** IMPORTANT *** you have to get a pointer to the pointer
                }

                // The callback can only fire after the source is attached here.
                CFRunLoopAddSource(runLoopGetCurrent, runLoopSrc, CFRunLoopCommonModes);

                // Once registered, the keys and the array are released; only the store and the
                // source are kept for teardown.
                CFRelease(ScDynamicStoreKey1);
                CFRelease(ScDynamicStoreKey2);
                CFRelease(ScDynamicStoreKey3);
                CFRelease(ScDynamicStoreKey4);
                CFRelease(ScDynamicStoreKey5);
                CFRelease(ScDynamicStoreKey6);
                CFRelease(cfArrayOfKeys);
            }
            catch (Exception)
            {
                // The exception is not rethrown: the constructor returns normally, the partly
                // built native objects are released, and the source has not been attached.
                if (ScDynamicStoreKey1 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey1);
                if (ScDynamicStoreKey2 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey2);
                if (ScDynamicStoreKey3 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey3);
                if (ScDynamicStoreKey4 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey4);
                if (ScDynamicStoreKey5 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey5);
                if (ScDynamicStoreKey6 != IntPtr.Zero)
                    CFRelease(ScDynamicStoreKey6);
                if (cfArrayOfKeys != IntPtr.Zero)
                    CFRelease(cfArrayOfKeys);
                if (scDynamicStore != IntPtr.Zero)
                    CFRelease(scDynamicStore);
                if (runLoopSrc != IntPtr.Zero)
                    CFRelease(runLoopSrc);
            }
        }

        void RemoveRunLoopSource()
        {
            // The check on the run loop field, cleared at the end, makes Dispose followed by the
            // finalizer release the store and source only once.
            if (runLoopGetCurrent != IntPtr.Zero)
            {
                CFRunLoopRemoveSource(runLoopGetCurrent, runLoopSrc, CFRunLoopCommonModes);
                CFRelease(scDynamicStore);
                CFRelease(runLoopSrc);

                runLoopGetCurrent = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The native arguments are ignored, so each notification raises the event once, whatever
        /// keys changed.
        /// </summary>
        void StateChanged(IntPtr store, IntPtr changedKeys, IntPtr info)
        {
            OnNetworkChanged();
        }

        void OnNetworkChanged()
        {
            // The null-conditional call drops a change when there are no subscribers.
            NetworkChanged?.Invoke(null, EventArgs.Empty);
        }

        public void Dispose()
        {
            ReleaseResources(true);
        }

        protected virtual void ReleaseResources(bool disposing)
        {
            RemoveRunLoopSource();
        }

        /// <summary>
        /// Signature matches the store's callout: the store, the array of changed keys and the
        /// context info pointer.
        /// </summary>
        private delegate void NativeChangeCallback(IntPtr store, IntPtr changedKeys, IntPtr info);

    }
}
