using System.Collections.Generic;
using Seldevel.Model;

namespace Seldevel.Entities
{
    /// <summary>A list of graph buckets and whether finer ones are available.</summary>
    public class BucketResult : IDataPointBuckets
    {
        public BucketResult()
        {
            Points = new List<IDataPointBucket>();
        }

        public BucketResult(List<IDataPointBucket> points)
        {
            Points = points ?? new List<IDataPointBucket>();
        }

        public List<IDataPointBucket> Points { get; set; }

        public bool MoreDetailAvailable { get; set; }

        /// <summary>Sets whether finer buckets are available.</summary>
        public void A(bool moreDetailAvailable)
        {
            MoreDetailAvailable = moreDetailAvailable;
        }
    }
}
