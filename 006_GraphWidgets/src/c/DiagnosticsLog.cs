using System;
using System.Collections.Generic;
using System.Linq;

namespace c
{
    /// <summary>
    /// Diagnostics logging: off unless categories are switched on (the debug report window, the command
    /// line or a test); each category turns on one kind of extra console output or an experimental feature.
    /// </summary>
    public static class DiagnosticsLog
    {
        /// <summary>The category that switches every category on.</summary>
        public const string AllCategories = "*";

        private static readonly object gate = new object();
        private static readonly HashSet<string> categories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Switches the categories on.</summary>
        public static void Enable(params string[] names)
        {
            lock (gate)
            {
                foreach (var name in names ?? Array.Empty<string>())
                {
                    if (!string.IsNullOrWhiteSpace(name))
                        categories.Add(name.Trim());
                }
            }
        }

        /// <summary>Switches every category off.</summary>
        public static void Disable()
        {
            lock (gate)
                categories.Clear();
        }

        public static IReadOnlyCollection<string> Categories
        {
            get
            {
                lock (gate)
                    return categories.ToArray();
            }
        }

        /// <summary>Whether any diagnostics logging is on.</summary>
        public static bool IsEnabled()
        {
            lock (gate)
                return categories.Count > 0;
        }

        public static bool A() => IsEnabled();

        /// <summary>Whether the category is on.</summary>
        public static bool IsCategoryEnabled(string category)
        {
            lock (gate)
                return categories.Contains(AllCategories) || (category != null && categories.Contains(category));
        }

        public static bool a(string category) => IsCategoryEnabled(category);

        /// <summary>Whether the experimental TCP packet type is offered (its own diagnostics category).</summary>
        public static bool SupportsTcp() => IsCategoryEnabled(nameof(SupportsTcp));
    }
}
