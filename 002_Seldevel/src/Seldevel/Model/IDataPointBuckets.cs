using System.Collections.Generic;
using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>The graph buckets of one host over a time range, newest first.</summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IDataPointBuckets
    {
        [Member(1)]
        List<IDataPointBucket> Points { get; set; }

        /// <summary>Smaller buckets than these could be had (the stored data is finer).</summary>
        [Member(2)]
        bool MoreDetailAvailable { get; set; }
    }

    public static class DataPointBucketsNames
    {
        /// <summary>The points.</summary>
        public static List<IDataPointBucket> A(this IDataPointBuckets buckets)
        {
            return buckets.Points;
        }
    }
}
