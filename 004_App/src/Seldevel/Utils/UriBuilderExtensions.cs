using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seldevel.Utils
{
    public static class UriBuilderExtensions
    {
        public static void SetQuery(this UriBuilder builder, Dictionary<string, object> query)
        {
            builder.Query = string.Join("&", query.Select(pair =>
                Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? string.Empty)));
        }
    }
}
