using System.Collections.Generic;
using System.ComponentModel;
using Seldevel.Model;

namespace Collector
{
    /// <summary>A snapshot of a loaded summary for lists (name, id, configuration, hosts).</summary>
    public class SummaryDetails : ISummaryDetails
    {
        private string name;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAllTargets { get; set; }

        public string UniqueID { get; set; }

        public string Name
        {
            get => name;
            set
            {
                if (name == value)
                    return;
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public int DbID { get; set; }

        public string ConfigurationID { get; set; }

        public List<ISummaryItem> Hosts { get; set; } = new List<ISummaryItem>();

        /// <summary>Only user summaries can be deleted; the all-targets summary stays.</summary>
        public bool Deletable => !IsAllTargets;
    }
}
