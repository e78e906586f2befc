using System.Collections.Generic;
using Seldevel.Model;

namespace SelfHostedWebAPI.Services
{
    /// <summary>The names the data service uses on a summary it shows.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class SummaryViewExtensions
    {
        extension(ISummary summary)
        {
            /// <summary>The name the summary is stored under: its unique ID.</summary>
            public string FILENAME => summary.UniqueID;

            /// <summary>The summary's entries (hosts).</summary>
            public IEnumerable<ISummaryItem> Summaries => (IEnumerable<ISummaryItem>)summary.Hosts ?? new ISummaryItem[0];
        }
    }
}
