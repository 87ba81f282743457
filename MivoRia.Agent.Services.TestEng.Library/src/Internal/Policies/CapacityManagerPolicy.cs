using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

/// <summary>
/// Defines a capacity manager policy object.
/// </summary>
internal class CapacityManagerPolicy : Policy, ICapacityManagerPolicy
{
    #region ICapacityManagerPolicy Members

    /// <summary>
    /// Maximum amount of time a capacity manager will wait for capacity updates.
    /// </summary>
    public Seconds MaxCapacityUpdatesWaitInterval { get; private set; } = Default.MaxCapacityUpdatesWaitInterval;

    #endregion // ICapacityManagerPolicy Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="CapacityManagerPolicy"/>.
    /// </summary>
    /// <param name="systemPolicy">Parent policy.</param>
    /// <param name="policyDictionary">Policy dictionary to initialize from, if any.</param>
    public CapacityManagerPolicy(ISystemPolicy   systemPolicy,
                                 IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
    {
    }

    #endregion // Constructors

    #region Private Classes

    /// <summary>
    /// Used when the policy dictionary gives no value for MaxCapacityUpdatesWaitInterval.
    /// </summary>
    private static class Default
    {
        /// <summary>
        /// Three seconds at most are spent waiting for capacity updates.
        /// </summary>
        public static readonly Seconds MaxCapacityUpdatesWaitInterval = new Seconds(3);
    }

    #endregion // Private Classes
}
