// Stand-in for macOS CoreServices' Launch Services (the host, not available here): the called members only.
// The default handler of each content type (or URL scheme) is kept in this process.
using System;
using System.Collections.Generic;

namespace CoreServices
{
    [Flags]
    public enum LSRoles : uint
    {
        None = 1,
        Viewer = 2,
        Editor = 4,
        Shell = 8,
        All = 0xFFFFFFFF,
    }

    public static class LaunchServices
    {
        private static readonly Dictionary<(string, LSRoles), string> handlers = new Dictionary<(string, LSRoles), string>();

        public static string GetDefaultRoleHandlerForContentType(string contentType, LSRoles roles)
        {
            lock (handlers)
                return handlers.TryGetValue((contentType, roles), out var h) ? h : null;
        }

        public static int SetDefaultRoleHandlerForContentType(string contentType, string handlerBundleId, LSRoles roles)
        {
            lock (handlers)
                handlers[(contentType, roles)] = handlerBundleId;
            return 0;
        }

        public static string GetDefaultHandlerForUrlScheme(string scheme)
        {
            lock (handlers)
                return handlers.TryGetValue((scheme, LSRoles.All), out var h) ? h : null;
        }

        public static int SetDefaultHandlerForUrlScheme(string scheme, string bundleId)
        {
            lock (handlers)
                handlers[(scheme, LSRoles.All)] = bundleId;
            return 0;
        }
    }
}
