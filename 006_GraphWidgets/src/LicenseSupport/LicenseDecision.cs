global using Hd = LicenseSupport.LicenseDecision;
using Seldevel.Licensing;
using TraceWindows;

namespace LicenseSupport
{
    /// <summary>
    /// What a licence window decided: the kind of result, the licence it produced and the mode chosen.
    /// The windows fill it through the short setters (A), ApplyLicenseAsync reads it through the getters.
    /// (Hd is the same type under its obfuscated name.)
    /// </summary>
    public class LicenseDecision
    {
        private DialogResultKind kind;
        private ILicense license;
        private LicenseStatusMode status;
        private bool statusSet;

        public LicenseDecision()
        {
        }

        public LicenseDecision(DialogResultKind kind)
        {
            this.kind = kind;
        }

        public void A(DialogResultKind value) => kind = value;

        public void A(ILicense value) => license = value;

        public void A(LicenseStatusMode value)
        {
            status = value;
            statusSet = true;
        }

        public DialogResultKind GetKind() => kind;

        public ILicense GetLicense() => license;

        /// <summary>The mode chosen; without one, the mode of the licence decided on.</summary>
        public LicenseStatusMode GetStatus() => statusSet ? status : license?.EffectiveMode ?? LicenseStatusMode.Unknown;
    }
}
