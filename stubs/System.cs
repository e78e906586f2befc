// Stand-in for the classic Xamarin.Mac `System.nfloat` and `System.NMath` (the host, not available here):
// a 64-bit float, as on 64-bit macOS, with the conversions and operators the code uses
// (a double converts to it implicitly, as the code's arithmetic on doubles and nfloats expects).
using System.Globalization;

#pragma warning disable CS8981 // the name is the host's

namespace System
{
    public readonly struct nfloat : IEquatable<nfloat>, IComparable<nfloat>
    {
        private readonly double value;

        public nfloat(double value)
        {
            this.value = value;
        }

        public static implicit operator nfloat(int v) => new nfloat(v);
        public static implicit operator nfloat(long v) => new nfloat(v);
        public static implicit operator nfloat(float v) => new nfloat(v);
        public static implicit operator nfloat(double v) => new nfloat(v);

        public static implicit operator double(nfloat v) => v.value;
        public static explicit operator float(nfloat v) => (float)v.value;
        public static explicit operator int(nfloat v) => (int)v.value;
        public static explicit operator long(nfloat v) => (long)v.value;

        public static nfloat operator +(nfloat v) => v;
        public static nfloat operator -(nfloat v) => new nfloat(-v.value);
        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.value + b.value);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.value - b.value);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.value * b.value);
        public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.value / b.value);
        public static nfloat operator %(nfloat a, nfloat b) => new nfloat(a.value % b.value);

        public static bool operator ==(nfloat a, nfloat b) => a.value == b.value;
        public static bool operator !=(nfloat a, nfloat b) => a.value != b.value;
        public static bool operator <(nfloat a, nfloat b) => a.value < b.value;
        public static bool operator >(nfloat a, nfloat b) => a.value > b.value;
        public static bool operator <=(nfloat a, nfloat b) => a.value <= b.value;
        public static bool operator >=(nfloat a, nfloat b) => a.value >= b.value;

        public bool Equals(nfloat other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is nfloat other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(nfloat other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString(CultureInfo.CurrentCulture);
    }

    public static class NMath
    {
        public static nfloat Abs(nfloat v) => new nfloat(Math.Abs((double)v));
        public static nfloat Min(nfloat a, nfloat b) => new nfloat(Math.Min((double)a, (double)b));
        public static nfloat Max(nfloat a, nfloat b) => new nfloat(Math.Max((double)a, (double)b));
        public static nfloat Round(nfloat v) => new nfloat(Math.Round((double)v));
        public static nfloat Ceiling(nfloat v) => new nfloat(Math.Ceiling((double)v));
        public static nfloat Floor(nfloat v) => new nfloat(Math.Floor((double)v));
    }
}
