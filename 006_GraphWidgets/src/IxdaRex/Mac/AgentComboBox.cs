using System;
using System.Linq;
using AppKit;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The pop-up that chooses where device discovery runs: this computer or one of the online
    /// sentinel agents of the discovery view model.
    /// </summary>
    public class AgentComboBox : NSPopUpButton
    {
        private readonly DiscoveryViewModel viewModel;

        public AgentComboBox(DiscoveryViewModel viewModel)
        {
            this.viewModel = viewModel;
            Activated += (s, e) => viewModel.SelectedAgent = viewModel.Agents.ElementAtOrDefault((int)IndexOfSelectedItem) ?? viewModel.SelectedAgent;
            Reload();
        }

        /// <summary>Fills the items from the view model's agents and selects its selected agent.</summary>
        public void Reload()
        {
            RemoveAllItems();
            foreach (var agent in viewModel.Agents)
                AddItem(agent.Name);
            var index = viewModel.Agents.ToList().IndexOf(viewModel.SelectedAgent);
            SelectItem(Math.Max(0, index));
        }
    }
}
