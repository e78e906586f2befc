using System.Reflection;

namespace Seldevel.Model
{
    [Obfuscation(ApplyToMembers = true)]
    public class QualityMetricFactorPS : IQualityMetricFactorPS
    {
        public float Tolerance { get; set; }
        public float GoodMultiple { get; set; }
        public float BadMultiple { get; set; }
    }
}
