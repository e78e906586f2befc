#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using CacheEntries;
using Collector;
using HostEntry = Collector.HostEntry;

#endregion
namespace Events
{
    public class RouteTable
    {

        public static int MaxHops = 63;

        //---------------------------------------------------------------
        #region My Stuff

        public class Hop
        {
            public float Weight;
            public IPAddress Address;
            public Hop() { }
        }

        public ushort LastReachableHop
        {
            get
            {
                for (int i = Hops.Length - 1; i >= 0; i--) // start from the end, decide which is the first non-NaN value
                {
                    if (Hops[i] != null && !FloatComparer.B(Hops[i].Weight) && i <= Capacity)
                        return (ushort)i;
                }
                return 0;
            }
        }

        bool frozen, dirty, closed, enabled, reserved;
        Hop[] hops;
        ushort capacity;
        float metric;
        RouteEntry origin;
        Sample topology;

        public bool Frozen { get { return frozen; } set { frozen = value; } }

        public bool IsFull
        {
            get { return (Hops.Length == RouteTable.MaxHops + 1); }
        }

        /// <summary>
        /// Checks if all the valid hops have values
        /// </summary>
        /// <returns>true if all avaiable hop counters have values</returns>
        public bool IsComplete
        {
            get
            {
                if (IsSized && HasMetric) // relies on the fact that the nodes are sorted by hop counters from the smallest to the greatest
                {
                    for (int i = 0; i < Capacity; i++) // Capacity ensures that we access no invalid nodes
                    {
                        if (Hops[i] == null)
                            return false;
                    }
                    return true;
                }
                else // manual check
                {
                    return Hops.All(hop => hop != null);
                }
            }
        }

        /// <summary>
        /// Counts the hops with the given address
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public int CountHopsFrom(System.Net.IPAddress address)
        {
            return Hops.Count(hop => hop != null && hop.Address.Equals(address));
        }




        public bool Dirty { get { return dirty; } set { dirty = value; } }

        public bool IsSized { get { return Capacity != ushort.MaxValue; } }

        public bool HasMetric { get { return !float.IsNaN(Metric); } }

        public Hop[] Hops { get { return hops; } private set { hops = value; } }

        public RouteSource RouteSource { get { return Topology.Values; } }

        public ushort Capacity { get { return capacity; } set { capacity = value; } }

        public float Metric { get { return metric; } set { metric = value; } }


        public bool Reserved { get { return reserved; } set { reserved = value; } }

        public RouteEntry Destination { get { return Topology.Reference; } }

        public RouteEntry Origin { get { return origin; } set { origin = value; } }

        public Sample Topology { get { return topology; } private set { topology = value; } }


        public bool Enabled { get { return enabled; } set { enabled = value; } }

        public bool Closed { get { return closed; } private set { closed = value; } }

        public RouteTable(Sample Owner, RouteEntry targetGroup, ushort Size, bool UsePrimaryUUDB)
        {
            Hops = new Hop[Size];
            Topology = Owner;
            Metric = float.NaN;
            Origin = targetGroup;
            Capacity = ushort.MaxValue;

            Closed = UsePrimaryUUDB;
        }

        public void Extend(int count)
        {
            Hop[] resized = Hops;
            Array.Resize(ref resized, Hops.Length + count);
            Hops = resized;
        }

        public void Resize(int size)
        {
            Hop[] resized = Hops;
            Array.Resize(ref resized, size + 1);
            Hops = resized;
        }

        public void SyncRoutes()
        {
            RouteSource.a(Destination.C());
        }

        public List<HostEntry> FindRoutesTo(IPAddress address)
        {
            List<HostEntry> hosts = new List<HostEntry>();
            for (ushort i = 1; i < Hops.Length; i++)
            {
                if (Hops[i] != null)
                {
                    if (Hops[i].Address.Equals(address) && Destination.C().HasHostAtHop(i))
                        hosts.Add(Destination.C()[i]);
                }
            }
            return hosts;
        }

        #endregion



    }
}
