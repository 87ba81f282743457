/*
 * Supplies ISystemLimitsPolicy on the Policy base, with both length caps initialized to 1024 from
 * a nested Default class; the constructor only forwards its dependencies to the base.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Foundation.Policy;



namespace
	MivoRia.Agent.Business.GlobalPolicies.Internal;



internal class
	SystemLimitsPolicy :
	Policy,
	ISystemLimitsPolicy
{
		public int
			TransactionErrorCodeMaxLength
			{get; private set;} =
		Default.TransactionErrorCodeMaxLength;

		public int
			TransactionErrorMessageMaxLength
			{get; private set;} =
		Default.TransactionErrorMessageMaxLength;



		/// <summary>
		/// These are const, so their values are inlined into the property initializers at compile
		/// time.
		/// </summary>
		private static class
			Default
		{
			public const int	TransactionErrorCodeMaxLength		= 1024;
			public const int	TransactionErrorMessageMaxLength	= 1024;
		}









		public
			SystemLimitsPolicy
		(
			ISystemPolicy	systemPolicy,
			IPolicyDictionary	policyDictionary
		)
			: base( systemPolicy, policyDictionary )
		{
		}
}
