using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Policy exposing settings used by the BreakdownMultiTestToSingleUrlTestsFactory
    /// </summary>
    internal interface IWfBreakdownMultiTestToSingleUrlTestsPolicy
    {
        /// <summary>
        /// (INTERNAL USE ONLY) This setting, if true, will enable the workflow step to directly submit the child tests directly to the next workflow step for immediate dispatch
        /// for execution.  This will bypass all test capacity controls and allow the child test to be executed.  If this is false, the child test is dispatched as a normal
        /// test (the default behavior).
        /// </summary>
        [PolicyDescription("(INTERNAL USE ONLY) This setting, if true, will enable the workflow step to directly submit the child tests directly to the next " +
                           "workflow step for immediate dispatch for execution. This will bypass all test capacity controls and allow the child test to be executed. " +
                           "If this is false, the child test is dispatched as a normal test (the default behavior).")]
        bool InternalAllowDirectChildTestExecution { get;  }
    }
}
