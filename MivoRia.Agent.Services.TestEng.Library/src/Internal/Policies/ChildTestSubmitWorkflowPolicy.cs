using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

/// <summary>
/// Defines a <see cref="ChildTestSubmitWorkflow"/> policy object.
/// </summary>
internal class ChildTestSubmitWorkflowPolicy : Policy, IChildTestSubmitWorkflowPolicy
{
    #region IChildTestSubmitWorkflowPolicy Members

    /// <summary>
    /// The child test submit timeout in seconds.
    /// </summary>
    public Seconds WorkflowCommitTimeoutSeconds { get; private set; } = Default.WorkflowCommitTimeoutSeconds;

    /// <summary>
    /// The maximum number of <see cref="ChildTestSubmitWorkflow"/> instances allowed to execute
    /// concurrently.
    /// </summary>
    public byte MaximumChildTestCapacity { get; private set; } = Default.MaximumChildTestCapacity;

    #endregion // IChildTestSubmitWorkflowPolicy Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="ChildTestSubmitWorkflowPolicy"/>.
    /// </summary>
    /// <param name="systemPolicy">Parent policy.</param>
    /// <param name="policyDictionary">Policy dictionary to initialize from, if any.</param>
    public ChildTestSubmitWorkflowPolicy(ISystemPolicy systemPolicy,
                                         IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
    {
    }

    #endregion // Constructors

    #region Private Classes

    /// <summary>
    /// Fallbacks when the policy dictionary leaves these settings out.
    /// </summary>
    private static class Default
    {
        /// <summary>
        /// Default maximum child test capacity.
        /// </summary>
        public const byte MaximumChildTestCapacity = 50;

        /// <summary>
        /// Child test submit interval default.
        /// </summary>
        public static readonly Seconds WorkflowCommitTimeoutSeconds = new Seconds(60);
    }

    #endregion // Private Classes
}
