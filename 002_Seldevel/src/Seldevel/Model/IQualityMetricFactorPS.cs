/*
 * One metric's scoring factor: a tolerance plus good and bad multiples, used by the three factors
 * of IQualityDefPS.
 */
using MessagePack;
using ProtoBuf;
using Remoting;
using System.Reflection;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IQualityMetricFactorPS
    {
        [Member(1)]
        float Tolerance { get; set; }
        [Member(2)]
        float GoodMultiple { get; set; }
        [Member(3)]
        float BadMultiple { get; set; }
    }
}
