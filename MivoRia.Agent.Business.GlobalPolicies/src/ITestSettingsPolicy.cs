/*
 * Declares the read-only step counts and time limits that bound test runs, synchronized on
 * startup, with TestSettingsPolicy providing the defaults. By the descriptions, a transaction's
 * overall time budget comes from its step count times RunningCalculationStepTimeValue, while
 * TransactionMaxStepTime caps each step on its own.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;



namespace
	MivoRia.Agent.Business.GlobalPolicies.Interfaces;



[PolicyDescription( "System-level policy settings which contains all test-level details." )]
[PolicySynchronization( PolicySynchronizationMode.SyncOnStartup )]
public interface
	ITestSettingsPolicy
{
	[PolicyDescription( "Maximum number of steps in a heartbeat transaction test." )]
	int MaxNumHeartBeatTransactionSteps
	{
		get;
	}



	[PolicyDescription( "Maximum number of steps in a transaction test." )]
	int MaxNumTransactionSteps
	{
		get;
	}



	[PolicyDescription( "The default maximum time allocated to pre-processing operations before the step begins in TxInterp." )]
	Milliseconds MaxPreProcessingTime
	{
		get;
	}



	[PolicyDescription( "The default maximum test run time for a non-browser test. " )]
	Milliseconds MaxTestTime
	{
		get;
	}



	[PolicyDescription( "The running calculation time value per step that is used to calculate the maximum transaction time." +
						"The formula for calculating the maximum transaction time is the number of steps multiplied by this value. " +
						"Typically, this is a different value than the maximum step time, but will become the same when overridden by test settings." +
						"Also, this is typcially a lower value than the max step time. It can also be set to equal to the max step time." +
						"There is no harm setting it higher than max step time," +
						"but it will become useless since the calculated transaction timeout will not be reached due to step timeouts being reached first." )]
	Milliseconds RunningCalculationStepTimeValue
	{
		get;
	}



	[PolicyDescription( "The default maximum step time for a transaction test. " +
						"This can be overridden by the test settings." )]
	Milliseconds TransactionMaxStepTime
	{
		get;
	}
}
