/*
 * Declares two read-only integer caps on the length of error codes and error messages carried in
 * test results, synchronized on startup; SystemLimitsPolicy initializes each to 1024.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;



namespace
	MivoRia.Agent.Business.GlobalPolicies.Interfaces;



[PolicyDescription( "System-level policy limits settings which contains limits for values being transmitted between microprocesses." )]
[PolicySynchronization( PolicySynchronizationMode.SyncOnStartup )]
public interface
	ISystemLimitsPolicy
{
	[PolicyDescription( "Max length of the test results error code. This value will get mapped to a " +
						"Mivoria WinHttpError upstream." )]
	int TransactionErrorCodeMaxLength
	{
		get;
	}



	[PolicyDescription( "Max length of the test results error message or transaction command failure. This value typically mirrors " +
						"that of SyntheticNodeEmulatedTestResultsData.TransactionCommandFailure" )]
	int TransactionErrorMessageMaxLength
	{
		get;
	}
}
