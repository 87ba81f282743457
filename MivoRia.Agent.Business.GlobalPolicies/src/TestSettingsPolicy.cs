/*
 * Supplies ITestSettingsPolicy on the Policy base, seeding each step count and time limit from a
 * nested Default class; the constructor does nothing beyond forwarding to the base.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;


namespace
	MivoRia.Agent.Business.GlobalPolicies.Internal;



internal class
	TestSettingsPolicy :
	Policy,
	ITestSettingsPolicy
{
	public int
		MaxNumHeartBeatTransactionSteps
		{get; private set;} =
	Default.MaxNumHeartBeatTransactionSteps;

	public int
		MaxNumTransactionSteps
		{get; private set;} =
	Default.MaxNumTransactionSteps;

	public Milliseconds
		MaxPreProcessingTime
		{get; private set;} =
	Default.MaxPreProcessingTime;

	public Milliseconds
		MaxTestTime
		{get; private set;} =
	Default.MaxTestTime;

	public Milliseconds
		RunningCalculationStepTimeValue
		{get; private set;} =
	Default.RunningCalculationStepTimeValue;

	public Milliseconds
		TransactionMaxStepTime
		{get; private set;} =
	Default.TransactionMaxStepTime;




	private static class
		Default
	{
		public static readonly int		MaxNumHeartBeatTransactionSteps			= 3;
		public static readonly int		MaxNumTransactionSteps					= 25;
		/// <summary>
		/// The arguments here and below evaluate to 60,000, 300,000, 30,000 and 60,000. With the
		/// 25-step maximum, the described transaction formula gives 25 × 30,000 = 750,000, whereas
		/// 25 steps each reaching the 60,000 step cap would total 1,500,000.
		/// </summary>
		public static readonly Milliseconds	MaxPreProcessingTime					= new Milliseconds( 1000 * 60 * 1 );
		public static readonly Milliseconds	MaxTestTime								= new Milliseconds( 1000 * 60 * 5 );
		public static readonly Milliseconds	RunningCalculationStepTimeValue			= new Milliseconds( 1000 * 30 );
		public static readonly Milliseconds	TransactionMaxStepTime					= new Milliseconds( 1000 * 60 * 1 );
	}






	public
		TestSettingsPolicy
	(
		ISystemPolicy			systemPolicy,
		IPolicyDictionary		policyDictionary
	)
		: base( systemPolicy, policyDictionary )
	{
	}
}
