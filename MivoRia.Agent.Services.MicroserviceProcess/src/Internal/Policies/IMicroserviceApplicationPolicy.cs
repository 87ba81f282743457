using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    /// <summary>
    /// Policy for Microservice Application.
    /// </summary>
    [PolicyDescription("System-level settings that affect the microservice application and its behavior.")]
    internal interface IMicroserviceApplicationPolicy
    {
        /// <summary>
        /// Whether the microservice application terminates itself upon an unhandled exception.
        /// </summary>
        ///
        [PolicyDescription(
            "If set to 'true' (the default), the microservice application will gracefully terminate itself upon notification by the .NET Framework " +
            "of an unhandled exception thrown in a background task or thread. Otherwise, if set to 'false', an unhandled exception will simply " +
            "be logged and the microservice application will continue execution, possibly in a degraded condition. Under normal circumstances, " +
            "unhandled exceptions usually indicate unexpected or unknown error conditions that have arisen during runtime due to one or more " +
            "programming errors. " +
            "DO NOT OVERRIDE THIS SETTING EXCEPT AT THE DIRECTION THE AGENT STACK LEAD OR AGENT TECHNICAL MANAGEMENT."
        )]
        bool TerminateOnUnhandledException { get; }
    }
}
