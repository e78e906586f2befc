using System.Threading.Tasks;
using Callbacks;
using LicenseSupport;
using TraceWindows;

namespace GraphWidgets
{
    /// <summary>
    /// Base of the licence and welcome windows (Panels): a modal HTML page window (Licensing2) whose result
    /// is a licence decision. Cfa completes with the decision; CfA tells whether a caller awaits it.
    /// Closing the window without a decision gives DialogResultKind.None.
    /// </summary>
    public abstract class Ip : IxdaRex.Mac.BetterModalController, ILicenseModal
    {
        protected readonly TaskCompletionSource<Hd> Cfa = new TaskCompletionSource<Hd>();

        protected readonly bool CfA;

        protected Ip(string page, bool awaitResult, string resourceRoot)
            : base(new Licensing2(awaitResult, page, resourceRoot, null))
        {
            CfA = awaitResult;
        }

        /// <summary>The HTML window.</summary>
        protected Licensing2 B() => (Licensing2)window;

        /// <summary>Shows the window and completes with its decision.</summary>
        public Task<LicenseDecision> ShowModalAsync(bool enforceModality)
        {
            IsEnforcingModality = enforceModality;
            Show();
            return Cfa.Task;
        }

        public override void Closed()
        {
            base.Closed();
            Cfa.TrySetResult(new LicenseDecision(DialogResultKind.None));
        }
    }
}
