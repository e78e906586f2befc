using Seldevel.Model;

namespace Seldevel.Alerts.Conditions
{
	public partial class QualityThresholdCondition
	{
		/// <summary>Takes the quality definition named by the stored <see cref="QualityDefId"/>.</summary>
		protected override void LoadFromConfig( AlertConditionConfig config )
		{
			base.LoadFromConfig( config );
			QualityDefPS = QualityDefPS.FindById( QualityDefId );
		}
	}
}
