using System.Threading.Tasks;

namespace LicenseSupport
{
    /// <summary>A licence window shown until it decides (GraphWidgets.Ip).</summary>
    public interface ILicenseModal
    {
        Task<LicenseDecision> ShowModalAsync(bool enforceModality);
    }
}
