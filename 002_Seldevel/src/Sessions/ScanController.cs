/*
 * Holds a replaceable PageCache and an Updated event carrying ScanUpdateArgs, with get/set and
 * add/remove methods in place of properties; each controller starts with its own new cache.
 */
using System;
using App.Networking;
using Caching;

namespace Sessions
{
    public partial class ScanController : DataValidator
    {
        /// <summary>
        /// SetRepository can replace this with any instance, including null.
        /// </summary>
        private PageCache _repository = new PageCache();
        public event EventHandler<ScanUpdateArgs> Updated;

        public PageCache GetRepository()
        {
            return _repository;
        }

        public void SetRepository(PageCache value)
        {
            _repository = value;
        }

        public void AddUpdated(EventHandler<ScanUpdateArgs> handler)
        {
            Updated += handler;
        }

        public void RemoveUpdated(EventHandler<ScanUpdateArgs> handler)
        {
            Updated -= handler;
        }

        public ScanController()
        {
        }
    }
}
