using CacheEntries;
using Collector;
using DataCollection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace App.Networking
{
    // The getter/setter names the engine (Collector.CollectorService, PingServerService) and the
    // session classes (Sessions.ScanSession) use for the session's properties; one member each.
    public partial interface ICollectorOptions
    {
        long GetIndex() => Index;

        long GetId() => Id;

        void SetId(long value) => Id = value;

        string GetName() => Name;

        void SetName(string value) => Name = value;

        string GetTitle() => Title;

        void SetTitle(string value) => Title = value;

        long GetSize() => Size;

        void SetSize(long value) => Size = value;

        string GetKey() => Key;

        void SetKey(string value) => Key = value;

        string GetSource() => Source;

        void SetSource(string value) => Source = value;

        CollectorMode GetMode() => Mode;

        void SetMode(CollectorMode value) => Mode = value;

        SessionPersistenceMode GetPersistence() => Persistence;

        DynamicDnsMode GetDynamicDns() => DynamicDns;

        bool GetPinned() => Pinned;

        bool GetPaused() => Paused;

        int GetPriority() => Priority;

        ItemsProvider GetOwner() => Owner;

        void SetOwner(ItemsProvider value) => Owner = value;

        DataValidator GetController() => Controller;
    }
}
