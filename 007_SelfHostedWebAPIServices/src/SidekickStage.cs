using System.Reflection;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Specifies the current stage of Sidekick's lifecycle.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum SidekickStage
    {
        /// <summary>
        /// Indicates initial state of Sidekick.
        /// </summary>
        Disabled,

        /// <summary>
        /// Indicates that Sidekick has not initialized, but may be run.
        /// </summary>
        Uninitialized,

        /// <summary>
        /// Indicates that Sidekick is in the initial targeting phase (cancellable).
        /// </summary>
        DiscoveringTargets,

        /// <summary>
        /// Indicates that Sidekick is actively running (cancellable).
        /// </summary>
        Running,

        /// <summary>
        /// Indicates that Sidekick has completed it's task(s).
        /// </summary>
        Done,
    }
}
