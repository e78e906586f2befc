using System;
using System.Collections.Generic;
using System.Linq;

namespace MagHubShared.Messaging
{
    /// <summary>
    /// Frame header IDs of the hub messages: the root type is the message's family (the namespace
    /// segment after MagHubShared.Messaging.Messages), the subtype its place among that family's
    /// message classes in ordinal name order. Both ends of a connection use this assembly.
    /// </summary>
    public static class TypeMapping
    {
        const string MessagesNamespace = "MagHubShared.Messaging.Messages.";

        static readonly Lazy<(Dictionary<Type, (MagHubMessageRootType RootType, byte SubType)> ids, Dictionary<(MagHubMessageRootType, byte), Type> types)> maps = new(Build);

        static (Dictionary<Type, (MagHubMessageRootType RootType, byte SubType)>, Dictionary<(MagHubMessageRootType, byte), Type>) Build()
        {
            var ids = new Dictionary<Type, (MagHubMessageRootType RootType, byte SubType)>();
            var types = new Dictionary<(MagHubMessageRootType, byte), Type>();
            var families = typeof(TypeMapping).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.Namespace != null && t.Namespace.StartsWith(MessagesNamespace, StringComparison.Ordinal))
                .GroupBy(t => t.Namespace.Substring(MessagesNamespace.Length).Split('.')[0]);
            foreach (var family in families)
            {
                if (!family.Key.EndsWith("Messages", StringComparison.Ordinal) ||
                    !Enum.TryParse(family.Key.Substring(0, family.Key.Length - "Messages".Length), out MagHubMessageRootType root))
                    continue;
                byte sub = 0;
                foreach (var type in family.OrderBy(t => t.FullName, StringComparer.Ordinal))
                {
                    ids[type] = (root, sub);
                    types[(root, sub)] = type;
                    sub++;
                }
            }
            return (ids, types);
        }

        public static (MagHubMessageRootType RootType, byte SubType) GetMessageTypeIDs(object message)
        {
            if (!maps.Value.ids.TryGetValue(message.GetType(), out var id))
                throw new ArgumentException($"{message.GetType()} is not a hub message");
            return id;
        }

        public static Type GetMessageType(MagHubMessageRootType rootType, byte subType)
        {
            if (!maps.Value.types.TryGetValue((rootType, subType), out var type))
                throw new ArgumentException($"No hub message {rootType}/{subType}");
            return type;
        }
    }
}
