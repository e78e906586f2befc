/*
 * Wraps Core Foundation and CFNetwork objects so that .NET code can hold them and turn host
 * lookups into .NET values. CFDataHandle and CFArrayHandle each own one reference to a native
 * object: they retain pointers they borrow, adopt pointers they created, and release once on
 * Dispose or finalization. SocketAddress encodes an IPEndPoint as BSD socket-address bytes inside
 * CF data, which CFHostResolver hands to CFNetwork for reverse lookups; forward lookups start from
 * a CF string. Both lookup paths start resolution, read the CF array it produces, and convert each
 * element into a .NET string or IPAddress.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Net.Sockets;

namespace Apple.Interop
{
    internal class CFDataHandle : ObjCRuntime.INativeObject, IDisposable
    {
        /// <summary>
        /// Native CFData reference owned by this instance; it is zero once released.
        /// </summary>
        internal IntPtr DataPointer;
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetTypeID")]
        public static extern nint CFDataGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataCreateWithBytesNoCopy")]
        private static extern IntPtr CFDataCreateWithBytesNoCopy(
            IntPtr p0, IntPtr p1, nint p2, IntPtr p3);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetLength")]
        private static extern nint CFDataGetLength(
            IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetBytePtr")]
        private static extern IntPtr CFDataGetBytePtr(
            IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataCreate")]
        private static extern IntPtr CFDataCreate(
            IntPtr p0, IntPtr p1, nint p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataCreateCopy")]
        private static extern IntPtr CFDataCreateCopy(
            IntPtr p0, IntPtr p1);
        /// <summary>
        /// Treats the pointer as borrowed, so the constructor below retains it and the handle holds
        /// its own reference.
        /// </summary>
        public CFDataHandle(IntPtr c): this(c, false)
        {
        }

        /// <summary>
        /// d true means the caller passes a reference it already owns, as from CFDataCreate, so no
        /// extra retain is made. d false retains a borrowed pointer. Either way the handle ends up
        /// with one reference for Release to give back.
        /// </summary>
        public CFDataHandle(IntPtr c, bool d)
        {
            if (!d) {
                CoreFoundationNative.CFRetain(c);
            }
            DataPointer = c;
            return;
        }

        ~CFDataHandle()
    {
            this.Release(false);
            return;
        }

        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
            return;
        }

        public IntPtr Handle
        { get { return DataPointer;
            }
        }

        /// <summary>
        /// Zeroing the pointer after CFRelease turns a second Dispose, or the finalizer after
        /// Dispose, into a no-op.
        /// </summary>
        protected virtual void Release(bool c)
        {
            if (DataPointer != IntPtr.Zero) {
                CoreFoundationNative.CFRelease(DataPointer);
                DataPointer = IntPtr.Zero;
            }
            return;
        }
        public nint Length
        {
            get { return CFDataGetLength(DataPointer); }
        }
        /// <summary>
        /// Copies Length bytes out of the CF buffer into a new managed array, which is not tied to
        /// the native object afterwards.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] data = new byte[(long)this.Length];
            Marshal.Copy(CFDataGetBytePtr(DataPointer), data, 0, data.Length);
            return data;
        }
        public IntPtr BytePointer
        {
            get { return CFDataGetBytePtr(DataPointer); }
        }
        /// <summary>
        /// CFDataCreate copies d bytes starting at c into a new object made with the default
        /// allocator. The result is an owned reference, hence true.
        /// </summary>
        public static CFDataHandle Create(
            IntPtr c,
            nint d)
        {
            return new CFDataHandle(CFDataCreate(IntPtr.Zero, c, d), true);
        }

        /// <summary>
        /// CFDataCreateCopy also returns an owned reference, so no retain is made.
        /// </summary>
        public CFDataHandle Copy()
        {
            return new CFDataHandle(CFDataCreateCopy(IntPtr.Zero, Handle), true);
        }
    }

    /// <summary>
    /// Keeps a managed byte array and a CF data object with the same contents side by side. Bytes
    /// and the indexer read the array, and Handle exposes the CF object.
    /// </summary>
    internal class NativeByteBuffer : IDisposable
    {
        private byte[] bytes;
        private CFDataHandle data;

        /// <summary>
        /// The array is pinned only while CFDataCreate copies it into the new CF object, so the pin
        /// does not need to last beyond the fixed block.
        /// </summary>
        public unsafe NativeByteBuffer(byte[] b)
        {
            bytes = b;
            fixed (byte* c = b) {
                data = CFDataHandle.Create((IntPtr)c, b.Length);
            }
        }

        /// <summary>
        /// Retains the borrowed CF data pointer and copies its bytes into the managed array at
        /// once.
        /// </summary>
        public NativeByteBuffer(IntPtr b)
        {
            data = new CFDataHandle(b, false);
            bytes = data.ToByteArray();
        }

        ~NativeByteBuffer()
        {
            Release(false);
        }

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        public IntPtr Handle
        {
            get { return data.Handle; }
        }

        public byte[] Bytes
        {
            get { return bytes; }
        }

        public byte this[int b]
        {
            get { return bytes[b]; }
        }

        /// <summary>
        /// Disposes the CF handle once. The managed array stays readable afterwards.
        /// </summary>
        protected virtual void Release(bool b)
        {
            if (data != null) {
                data.Dispose();
                data = null;
            }
        }
    }

    internal class SocketAddress : NativeByteBuffer
    {
        public SocketAddress(IPEndPoint b) : base(ToNative(b))
        {
        }
        /// <summary>
        /// Reads a BSD socket address from CF data. Byte 1 is the address family, and bytes 2 and 3
        /// hold the port high byte first. Family 30 (AF_INET6 on Apple platforms) takes 16 address
        /// bytes from offset 8, family 2 (AF_INET) takes 4 bytes from offset 4, and any other
        /// family throws. Example: port bytes 0x1F, 0x90 give (0x1F &lt;&lt; 8) + 0x90 = 8080.
        /// </summary>
        internal static IPEndPoint FromNative(IntPtr b)
        {
            using (NativeByteBuffer c = new NativeByteBuffer(b))
            {
                if (c[1] == 30)
                {
                    int d = (c[2] << 8) + c[3];
                    byte[] e = new byte[16];
                    Buffer.BlockCopy(c.Bytes, 8, e, 0, 16);
                    return new IPEndPoint(new IPAddress(e), d);
                }

                if (c[1] == 2)
                {
                    int g = (c[2] << 8) + c[3];
                    byte[] h = new byte[4];
                    Buffer.BlockCopy(c.Bytes, 4, h, 0, 4);
                    return new IPEndPoint(new IPAddress(h), g);
                }

                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Builds a 16-byte sockaddr_in or a 28-byte sockaddr_in6. Byte 0 holds the structure
        /// length and byte 1 the family. Bytes 2 and 3 hold the port high byte first, so 8080
        /// becomes 0x1F, 0x90. The address bytes follow, and all other bytes stay zero. A null
        /// endpoint or any family other than IPv4 and IPv6 throws.
        /// </summary>
        private static byte[] ToNative(IPEndPoint b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(Native.StringTable.GetString9());
            }

            if (b.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] c = new byte[16];
                c[0] = 16;
                c[1] = 2;
                c[2] = (byte)(b.Port >> 8);
                c[3] = (byte)(b.Port & 0x00FF);
                Buffer.BlockCopy(b.Address.GetAddressBytes(), 0, c, 4, 4);
                return c;
            }

            if (b.AddressFamily == AddressFamily.InterNetworkV6)
            {
                byte[] d = new byte[28];
                d[0] = 32;
                d[1] = 30;
                d[2] = (byte)(b.Port >> 8);
                d[3] = (byte)(b.Port & 0x00FF);
                // The IPv6 address starts at offset 8, after the four flow-information bytes,
                // which stay zero.
                Buffer.BlockCopy(b.Address.GetAddressBytes(), 0, d, 8, 16);
                return d;
            }

            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Uses the same ownership scheme as CFDataHandle, but rejects a zero pointer up front.
    /// </summary>
    public class CFArrayHandle : ObjCRuntime.INativeObject, IDisposable
    {
        internal IntPtr Pointer;
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFArrayGetTypeID")]
        public static extern nint CFArrayGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFArrayCreate")]
        private static extern IntPtr CFArrayCreate(
            IntPtr p0, IntPtr p1, nint p2, IntPtr p3);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFArrayGetValueAtIndex")]
        extern static internal IntPtr CFArrayGetValueAtIndex(
            IntPtr p0, nint p1);
        
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFArrayGetCount")]
        extern static nint CFArrayGetCount(
            IntPtr p0);
        
        internal CFArrayHandle(IntPtr b) : this(b, false)
        {
        }

        /// <summary>
        /// c true adopts an owned reference. c false retains a borrowed one, such as the arrays
        /// CFHost hands out.
        /// </summary>
        internal CFArrayHandle(IntPtr b, bool c)
        {
            if (b == IntPtr.Zero)
                throw new ArgumentNullException(Native.StringTable.GetString0());
            Pointer = b;
            if (!c) {
                CoreFoundationNative.CFRetain(b);
            }
            return;
        }

        public IntPtr Handle
        { get { return Pointer;
            }
        }

        ~CFArrayHandle()
    {
            this.Release(false);
            return;
        }

        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
            return;
        }

        protected virtual void Release(bool b)
        {
            if (Pointer != IntPtr.Zero) {
                CoreFoundationNative.CFRelease(Pointer);
                Pointer = IntPtr.Zero;
            }
            return;
        }
        /// <summary>
        /// Nothing is checked here, so b must lie in 0 to Count - 1.
        /// </summary>
        public IntPtr GetValue(nint b)
        {
            return CFArrayGetValueAtIndex(Pointer, b);
        }
        /// <summary>
        /// Works on a bare array pointer and neither retains nor releases it.
        /// </summary>
        public static nint GetCount(
            IntPtr b)
        {
            return CFArrayGetCount(b);
        }

        public nint Count
        {
            get { return CFArrayGetCount(Pointer); }
        }
    }

public class CFHostResolver : ObjCRuntime.INativeObject, IDisposable
    {
        /// <summary>
        /// Owned CFHost reference from one of the create calls; Release gives it back once and
        /// zeroes it.
        /// </summary>
        IntPtr host;
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostCreateWithName")]
        extern static IntPtr CFHostCreateWithName(IntPtr p0, IntPtr p1);
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostCreateWithAddress")]
        extern static IntPtr CFHostCreateWithAddress(IntPtr p0, IntPtr p1);
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostStartInfoResolution")]
        extern static bool CFHostStartInfoResolution(IntPtr p0, InfoType p1, ref StreamError p2);
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostCancelInfoResolution")]
        extern static bool CFHostCancelInfoResolution(IntPtr p0, InfoType p1);
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostGetAddressing")]
        extern static IntPtr CFHostGetAddressing(IntPtr p0, ref bool p1);
        [DllImport("/System/Library/Frameworks/CFNetwork.framework/CFNetwork", EntryPoint="CFHostGetNames")]
        extern static IntPtr CFHostGetNames(IntPtr p0, ref bool p1);
        public IntPtr Handle {
            get {
                return host;
            }
        }
        /// <summary>
        /// The CFString is disposed as soon as the CFHost has been created from it.
        /// </summary>
        public CFHostResolver(string hostname)
        {
            using (var s = new CoreFoundation.CFString (hostname))
                host = CFHostCreateWithName(IntPtr.Zero, s.Handle);
            return;
        }
        /// <summary>
        /// Wraps the address in an endpoint with port 0 and encodes it as socket-address CF data.
        /// Its handle goes to CFHostCreateWithAddress, and the buffer is disposed once the host
        /// exists.
        /// </summary>
        public CFHostResolver(IPAddress address)
        {
            using (SocketAddress array = new SocketAddress (new IPEndPoint (address, 0)))
                host = CFHostCreateWithAddress (IntPtr.Zero, array.Handle);
            return;
        }
        ~CFHostResolver()
        {
            this.Release(false);
            return;
        }
        protected virtual void Release(bool b)
        {
            if (host != IntPtr.Zero) {
                CoreFoundationNative.CFRelease(host);
                host = IntPtr.Zero;
            }
            return;
        }
        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
            return;
        }
        /// <summary>
        /// b chooses how failure is reported: true throws, false returns an empty array. The stream
        /// error code is checked before the call's return value, so a reported error decides the
        /// message even when the call also returned false.
        /// </summary>
        public string[] GetNames(bool b)
        {
            var st = new StreamError ();
            var res = CFHostStartInfoResolution(host, InfoType.Names, ref st);
            if (st.Code != 0) {
                if (b)
                    throw new Exception (string.Format (Native.StringTable.GetString1(), Native.StringTable.GetString2(), st.Code, st.Domain));
                return new string[0];
            }
            if (!res)
            {
                if (b)
                    throw new Exception (Native.StringTable.GetString3());
                return new string[0];
            }
            
            try {
                // CFHostGetNames returns a reference the caller does not own. The one-argument
                // CFArrayHandle constructor retains it, and the using block releases that retain.
                // A zero pointer makes the constructor throw.
                using (var array = new CFArrayHandle (CFHostGetNames (host, ref res))) {
                    var count = array.Count;
                    string[] names = new string[count];
                    for (int i = 0; i < count; i++) {
                                    IntPtr ptr = array.GetValue (i);
                        // The implicit conversion from CFString to string copies the text, so
                        // nothing native is kept in the result.
                        names[i] = new CoreFoundation.CFString (ptr);
                    }
                    return names;
                }
            } finally {
                // The finally block runs both after the names are copied and when copying throws.
                CFHostCancelInfoResolution(host, InfoType.Addresses);
            }
        }
        /// <summary>
        /// Unlike GetNames, every failure here throws ResolverException. Each array element is CF
        /// data holding a socket address. It is decoded with the same family byte and offsets as
        /// SocketAddress.FromNative, and the port is dropped.
        /// </summary>
        public IPAddress[] GetAddresses()
        {
            var st = new StreamError ();
            var res = CFHostStartInfoResolution(host, InfoType.Addresses, ref st);
            if (st.Code != 0) {
                throw new ResolverException (Native.StringTable.GetString4());
            }
            if (!res)
            {
                throw new ResolverException (Native.StringTable.GetString3());
            }
            
            try {
                using (var array = new CFArrayHandle (CFHostGetAddressing (host, ref res))) {
                    var count = array.Count;
                    IPAddress[] ips = new IPAddress[count];
                    for (int i = 0; i < count; i++) {
                        // The element belongs to the array, so its bytes are copied without taking
                        // a reference.
                        byte[] data = CFDataBytes.ToByteArray (array.GetValue (i));
                        // Eight bytes are the minimum for an IPv4 entry, whose address occupies
                        // offsets 4 to 7. BitConverter.ToString adds the raw bytes to the message
                        // as hyphen-separated hex.
                        if (data.Length < 8)
                            throw new ResolverException (Native.StringTable.GetString5 () + BitConverter.ToString (data));
                        byte[] raw_address;
                        if (data [1] == 2) {
                            raw_address = new byte[4];
                            Buffer.BlockCopy (data, 4, raw_address, 0, 4);
                        } else if (data [1] == 30) {
                            raw_address = new byte[16];
                            Buffer.BlockCopy (data, 8, raw_address, 0, 16);
                        }
                        else
                            throw new ResolverException (Native.StringTable.GetString6() + BitConverter.ToString (data));
                        
                        ips [i] = new IPAddress (raw_address);
                    }
                    return ips;
                }
            } finally {
                CFHostCancelInfoResolution(host, InfoType.Addresses);
            }
        }

        /// <summary>
        /// Passed as the info type, to select what CFHostStartInfoResolution resolves and what the
        /// cancel call stops.
        /// </summary>
        private enum InfoType : int
        {
            Addresses = 0,
            Names = 1,
            Reachability = 2,
        }

        /// <summary>
        /// Filled in by CFHostStartInfoResolution; a Code of 0 means no error was reported. The
        /// field order must match the native CFStreamError layout, because the struct is passed by
        /// reference.
        /// </summary>
        private struct StreamError
        {
            public nint Domain;
            public int Code;
        }
    }

/// <summary>
/// Stateless helper that copies the bytes out of a CF data pointer without retaining or releasing
/// it, for data owned elsewhere, such as array elements.
/// </summary>
public static class CFDataBytes
{
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetLength")]
        extern static nint CFDataGetLength(
            IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetBytePtr")]
        extern static IntPtr CFDataGetBytePtr(
            IntPtr p0);
        public static byte[] ToByteArray(IntPtr p)
        {
            var data = new byte[(long)CFDataGetLength(p)];
            Marshal.Copy(CFDataGetBytePtr(p), data, 0, data.Length);
            return data;
        }
    }
}
