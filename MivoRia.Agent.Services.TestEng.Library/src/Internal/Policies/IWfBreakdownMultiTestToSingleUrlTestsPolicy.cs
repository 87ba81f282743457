/*
 * One internal switch for the step that breaks a multi-test into single-URL tests. True sends
 * child tests straight to the next step and skips capacity controls. False dispatches them as
 * normal tests.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IWfBreakdownMultiTestToSingleUrlTestsPolicy {

        [PolicyDescription("(INTERNAL USE ONLY) This setting, if true, will enable the workflow step to directly submit the child tests directly to the next workflow step for immediate dispatch for execution. This will bypass all test capacity controls and allow the child test to be executed. If this is false, the child test is dispatched as a normal test (the default behavior).")]
        bool InternalAllowDirectChildTestExecution { get; }
    }
}
