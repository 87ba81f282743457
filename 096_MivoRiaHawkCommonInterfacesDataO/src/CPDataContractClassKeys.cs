/*
 * Gives each data contract class name a distinct short key, numbered 1 to 27 with no gaps or
 * repeats.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public class CPDataContractClassKeys
	{	
		/// <summary>
		/// Because these are const fields, their values are copied into calling assemblies at
		/// compile time, so changing a value requires rebuilding every consumer. A new key takes
		/// the next free number, 28.
		/// </summary>
		public const short FeederAssociatedApplicationVersionClassKey = 1;
		public const short FeederAuthenticationClassKey = 2;
		public const short FeederAlertGroupItemClassKey = 3;
		public const short FeederAssociatedRequestHeaderFlyweightClassKey = 4;
		public const short FeederCustomTestDataElementFlyweightClassKey = 5;
		public const short FeederFileReferenceClassKey = 6;
		public const short FeederBandwidthThrottleSettingsClassKey = 7;
		public const short FeederSyntheticMonitorSetClassKey = 8;
		public const short SyntehticNodeTestClassKey = 9;
		public const short SyntheticNodeConfigurationDataClassKey = 10;
		public const short HostFailureDataClassKey = 11;
		public const short HostFailureDataItemClassKey = 12;
		public const short SyntheticAgentLicenseRequestDataClassKey = 13;
		public const short SyntheticAgentLicenseResponseDataClassKey = 14;
		public const short SyntheticNodeConfigurationApplicationTypeVersionsDataClassKey = 15;
		public const short SyntheticNodeFileReferenceData = 16;
		public const short FeederContentZoneClassKey = 17;
		public const short FeederContentZoneRuleFlyweightClassKey = 18;
		public const short DivisionGlobalVariableDataClassKey = 19;
		public const short GlobalVariableDataClassKey = 20;
		public const short FeederHostCollectionBlacklistClassKey = 21;
		public const short FeederRouterHostContainerClassKey = 22;
		public const short FeederRouterHostClassKey = 23;
		public const short IpRangeRouterHostIndexClassKey = 24;
		public const short FeederRouterHostPatternClassKey = 25;
		public const short FeederLabelClassKey = 26;
		/// <summary>
		/// This is the highest key in use. A new constant must not reuse a number from 1 to 27,
		/// because two classes sharing a key could not be told apart by it.
		/// </summary>
		public const short FeederLabelValueClassKey = 27;
	}
}
