using System;
using App.Core;

namespace Seldevel.Utils
{
    public static class GuidExtensions
    {
        public static string ToBase32(this Guid guid)
        {
            return guid.ToByteArray().ToBase32();
        }

        public static string NewBase32Guid()
        {
            return Guid.NewGuid().ToBase32();
        }
    }
}
