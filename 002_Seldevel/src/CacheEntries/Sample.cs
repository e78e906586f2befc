/*
 * Holds one timed sample of float values for a route: a time, a duration, flags, and a RouteSource
 * of values whose layout comes from the RouteEntry's hosts. A value is looked up per host by
 * asking the route for the host's index, then reading either by position when the route is
 * sequential or by keyed lookup otherwise. Assigning Reference keeps the routes' ReferenceCount in
 * step, decrementing the old route and incrementing the new one. The full constructor treats an
 * unspecified time kind as UTC and rejects every other non-UTC kind.
 */
using System;
using Collector;

namespace CacheEntries
{
    public partial class Sample
    {
        private long id;
        private long key;
        private RouteEntry reference;
        private bool isPinned;
        private bool isReady;
        private bool isFlagged;
        private bool isHidden;
        private DateTime time;
        private TimeSpan duration;
        private RouteSource values;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public long Key
        {
            get { return key; }
            set { key = value; }
        }

        public RouteEntry Reference
        {
            get { return reference; }
            set
            {
                // Reassigning the same route returns early, so the count is not bumped twice.
                if (reference == value)
                {
                    return;
                }

                if (reference != null)
                {
                    var previous = reference;
                    previous.ReferenceCount = previous.ReferenceCount - 1;
                }

                reference = value;

                var current = reference;
                current.ReferenceCount = current.ReferenceCount + 1;
            }
        }

        public bool IsPinned
        {
            get { return isPinned; }
            set { isPinned = value; }
        }

        public bool IsReady
        {
            get { return isReady; }
            set { isReady = value; }
        }

        public bool IsFlagged
        {
            get { return isFlagged; }
            set { isFlagged = value; }
        }

        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public RouteSource Values
        {
            get { return values; }
            set { values = value; }
        }

        /// <summary>
        /// Returns false with value 0 when the route has no index for the host. Samples marked
        /// ready are read without locking; others lock on Values while reading.
        /// </summary>
        public bool TryGetValue2(Collector.HostEntry host, out float value)
        {
            if (Reference.TryGetIndex(host.HostID, out var index))
            {
                if (IsReady)
                {
                    return TryGetValue(index, out value);
                }

                lock (Values)
                {
                    return TryGetValue(index, out value);
                }
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// With a sequential route, index n is stored at position n - 1, so index 3 reads
        /// Values.Values[2]; index 0 or an index beyond Count falls through to the keyed lookup on
        /// Values.
        /// </summary>
        private bool TryGetValue(ushort index, out float value)
        {
            if (reference.IsSequential && index > 0  && index <= Values.Count)
            {
                value = Values.Values[index - 1];
                return true;
            }

            if (Values.TryGetValue(index, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to FloatComparer.NoValue when no value exists, so a caller that must tell a
        /// missing value from that result should use TryGetValue2.
        /// </summary>
        public float GetValue(Collector.HostEntry host)
        {
            if (TryGetValue2(host, out var value))
            {
                return value;
            }

            return FloatComparer.NoValue;
        }

        /// <summary>
        /// Indexes Values directly with the given index, without the host-to-index mapping that
        /// GetValue goes through.
        /// </summary>
        public string FormatValue(ushort index)
        {
            return FloatComparer.Format(Values[index], 2, App.Strings.StringTable.GetString64(), null);
        }

        public Sample()
        {

        }

        /// <summary>
        /// Assigns all ten fields of the original to the new Sample.
        /// </summary>
        public Sample Clone()
        {
            var clone = new Sample
                        {
                            reference = reference
                        };

            clone.Key = this.Key;
            clone.Values = this.Values;
            clone.IsReady = this.IsReady;
            clone.IsFlagged = this.IsFlagged;
            clone.IsPinned = this.IsPinned;
            clone.Reference = this.Reference;
            clone.Time = this.Time;
            clone.Duration = this.Duration;
            clone.Id = this.Id;
            clone.IsHidden = this.IsHidden;
            return clone;
        }

        public Sample(bool flagged, DateTime sampleTime, TimeSpan sampleDuration, RouteEntry route)
        {
            if (route == null)
            {
                throw new Exception(App.Strings.StringTable.GetString512());
            }

            // A time of Unspecified kind is taken as UTC, while a Local time is not converted and
            // fails the next check.
            if (sampleTime.Kind == DateTimeKind.Unspecified)
            {
                sampleTime = DateTime.SpecifyKind(sampleTime, DateTimeKind.Utc);
            }

            if (sampleTime.Kind != DateTimeKind.Utc)
            {
                throw new Exception(string.Format(App.Strings.StringTable.GetString513(), sampleTime.Kind));
            }

            IsFlagged = flagged;
            Time = sampleTime;
            Duration = sampleDuration;
            Reference = route;
            // Value storage is built from the route's hosts, so its layout matches the route as it
            // stands at construction.
            Values = RouteSource.Create(route.Hosts);
        }

        /// <summary>
        /// Lighter constructor that starts at DateTime.MinValue with zero duration and assigns the
        /// field directly, so the route's ReferenceCount is not changed.
        /// </summary>
        public Sample(RouteEntry route)
        {
            if (route == null)
            {
                throw new Exception(App.Strings.StringTable.GetString514());
            }

            IsFlagged = false;
            Time = DateTime.MinValue;
            Duration = TimeSpan.Zero;
            reference = route;
            Values = RouteSource.Create(route.Hosts);
        }
    }
}
