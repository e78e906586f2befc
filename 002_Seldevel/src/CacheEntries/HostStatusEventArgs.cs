/*
 * Event argument carrying a host entry with its connection count, priority, latency and failed
 * flag, each read and written through a pair of same-named methods, with no checks on the values.
 */
using System;

namespace CacheEntries
{
    public class HostStatusEventArgs : EventArgs
    {
        private int connections;
        private HostEntry host;
        /// <summary>
        /// Priority is a byte, so it ranges from 0 to 255.
        /// </summary>
        private byte priority;
        private float latency;
        private bool isFailed;
        public int Connections()
        {
            return connections;
        }
        public void Connections(int f)
        {
            connections = f;
        }
        public HostEntry Host()
        {
            return host;
        }
        public void Host(HostEntry f)
        {
            host = f;
        }
        public byte Priority()
        {
            return priority;
        }

        public void Priority(byte f)
        {
            priority = f;
        }
        public float Latency()
        {
            return latency;
        }

        public void Latency(float f)
        {
            latency = f;
        }
        public bool IsFailed()
        {
            return isFailed;
        }

        public void IsFailed(bool f)
        {
            isFailed = f;
        }
        public HostStatusEventArgs() { }
    }
}
