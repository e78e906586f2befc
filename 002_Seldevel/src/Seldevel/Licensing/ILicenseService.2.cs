using System.Threading.Tasks;

namespace Seldevel.Licensing
{
    public partial interface ILicenseService
    {
        /// <summary>Hands the service the application's way of creating a collector for a session.</summary>
        void SetSummaryCollector(AppShell.SummaryCollector collector);

        Task<ILicense> GetCurrentLicenseAsync();
    }
}
