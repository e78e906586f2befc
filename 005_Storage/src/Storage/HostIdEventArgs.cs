/*
 * Event arguments carrying a single long id, which starts at zero and is read with GetId and set
 * with SetId.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using Seldevel.Model;
using Newtonsoft.Json;

namespace Storage
{
    public class HostIdEventArgs : EventArgs
    {
        public long GetId() => id;

        public void SetId(long value) => this.id = value;

        private long id;
    }
}
