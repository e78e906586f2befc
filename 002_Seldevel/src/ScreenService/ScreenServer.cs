using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text;

namespace ScreenService
{
    /// <summary>
    /// Serves the screens and resources of the program from its resource folder: the alert
    /// packages' manifests and scripts (read by the server controller), and the HTML pages of the
    /// settings screens with the request's editable settings and working state passed back.
    /// </summary>
    public partial class ScreenServer : Remoting.RemotableService, IScreenService
    {
        private readonly string resourceRoot;

        public ScreenServer(Remoting.IServerTransport transport, string resourceRoot)
            : base(transport, nameof(ScreenServer), true)
        {
            this.resourceRoot = Path.GetFullPath(resourceRoot ?? AppContext.BaseDirectory);
        }

        public string ResourceRoot => resourceRoot;

        /// <summary>The full path of a resource, which must lie inside the resource folder.</summary>
        private string ResolvePath(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentException(nameof(resourceName));
            var relative = resourceName.Replace('\\', '/').TrimStart('/');
            var full = Path.GetFullPath(Path.Combine(resourceRoot, relative));
            var root = resourceRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) ? resourceRoot : resourceRoot + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.Ordinal))
                throw new UnauthorizedAccessException(resourceName);
            return full;
        }

        public byte[] GetBinaryResource(string resourceName)
        {
            var supplied = ResourceLoader.Supply(resourceName);
            if (supplied != null)
                return supplied;
            var path = ResolvePath(resourceName);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public string GetStringResource(string resourceName)
        {
            var supplied = ResourceLoader.Supply(resourceName);
            if (supplied != null)
                return Encoding.UTF8.GetString(supplied);
            var path = ResolvePath(resourceName);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        public IScreenResponse GetPage(IScreenRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            var response = new ScreenResponse
            {
                HTML = GetStringResource(request.Page) ?? string.Empty,
                EditableSettings = request.EditableSettings,
                WorkingStateData = request.WorkingStateData ?? new ExpandoObject()
            };
            return response;
        }

        /// <summary>
        /// An action on a page: the page is served again with the settings and working state the
        /// request carries, and the request's parameters merged into the working state.
        /// </summary>
        public IScreenResponse DoAction(IScreenRequest request)
        {
            var response = (ScreenResponse)GetPage(request);
            if (request.RequestParams != null)
            {
                var state = (IDictionary<string, object>)response.WorkingStateData;
                foreach (var kv in (IDictionary<string, object>)request.RequestParams)
                    state[kv.Key] = kv.Value;
            }
            return response;
        }
    }
}
