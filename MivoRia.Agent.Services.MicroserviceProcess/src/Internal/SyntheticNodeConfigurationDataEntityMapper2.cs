/*
 * Extends the base mapper so that one dictionary also carries node policy and test monitors policy
 * settings, each key built from that policy's own section prefix. MapEntity lets the base class
 * validate the entity and fill the core server lists first, then adds node and monitor settings.
 * The casts to IDictionary and back rely on the base returning a Dictionary. Node settings mix
 * values written only when present or positive with flag-derived values that are always written as
 * "true" or "false".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.ValueTypes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	internal class SyntheticNodeConfigurationDataEntityMapper2 : SyntheticNodeConfigurationDataEntityMapper
	{
		protected INodePolicy NodePolicy { get; }
        protected ITestMonitorsPolicy TestMonitorsPolicy { get; }

		public SyntheticNodeConfigurationDataEntityMapper2(ICoreServersListsPolicy coreServersListPolicy, ICoreServersPolicy coreServersPolicy, INodePolicy nodePolicy, ITestMonitorsPolicy testMonitorsPolicy) : base(coreServersListPolicy, coreServersPolicy)
		{
			NodePolicy = nodePolicy;
            TestMonitorsPolicy = testMonitorsPolicy;
		}

		public override IReadOnlyDictionary<string, string> MapEntity(ISyntheticNodeConfigurationData entity)
		{
			// base.MapEntity throws on a null entity before this cast is reached; the object it
			// returns is a Dictionary, so the additions below land in that same instance.
			IDictionary<string, string> dstPolicySettings = (IDictionary<string, string>)base.MapEntity(entity);

			MapToNodePolicy(dstPolicySettings, entity);
            MapToTestMonitorsPolicy(dstPolicySettings, entity);

            return (IReadOnlyDictionary<string, string>)dstPolicySettings;
		}

		protected virtual void MapToNodePolicy(IDictionary<string, string> dstPolicySettings, ISyntheticNodeConfigurationData entity)
		{
			// Map NodePolicy:
			var policySectionPrefix = ((IPolicyInternals)NodePolicy).PolicySectionPrefix;
			String BuildPolicyName(string policyName) => policySectionPrefix + policyName;

			// A zero or negative ASN, continent, core count or location id counts as absent and is
			// left out.
			if (entity.AsnValue > 0)
				dstPolicySettings[BuildPolicyName("AsnNumber")] = entity.AsnValue.ToString();

			// bool.ToString gives "True" or "False", which is lowered to "true" or "false"; flags
			// are always written, so an unset flag still yields an explicit false setting.
			dstPolicySettings[BuildPolicyName("CanRunInstantTests")] = entity.SyntheticLocationBitFlags.HasFlag(Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags.InstantTestsCapable).ToString().ToLower();
			dstPolicySettings[BuildPolicyName("CanRunScheduledTests")] = entity.SyntheticLocationBitFlags.HasFlag(Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags.ScheduledTestsCapable).ToString().ToLower();

			if (entity.CityName != null)
				dstPolicySettings[BuildPolicyName("City")] = entity.CityName;

			if (entity.ContinentId > 0)
				dstPolicySettings[BuildPolicyName("ContinentId")] = entity.ContinentId.ToString();

			if (entity.CoresPerMachine > 0)
				dstPolicySettings[BuildPolicyName("CoresAllowed")] = entity.CoresPerMachine.ToString();

			if (entity.CountryName != null)
				dstPolicySettings[BuildPolicyName("Country")] = entity.CountryName;

			// GeoLocation is written only when both coordinates exist; the invariant culture keeps
			// a decimal point, so 51.5 and -0.12 give "51.5, -0.12".
			if (entity.Latitude.HasValue && entity.Longitude.HasValue)
			{
				dstPolicySettings[BuildPolicyName("GeoLocation")] = String.Format(CultureInfo.InvariantCulture, "{0}, {1}", entity.Latitude.Value, entity.Longitude.Value);
			}

			dstPolicySettings[BuildPolicyName("IgnoreTestDataSizeLimits")] = entity.SyntheticLocationBitFlags.HasFlag(Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags.IgnoreTestDataSizeLimits).ToString().ToLower();

			dstPolicySettings[BuildPolicyName("IsNodePaused")] = entity.SyntheticLocationBitFlags.HasFlag(Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags.NodePaused).ToString().ToLower();

			if (entity.IspName != null)
				dstPolicySettings[BuildPolicyName("IspName")] = entity.IspName;

			if (entity.SyntheticLocationId > 0)
				dstPolicySettings[BuildPolicyName("Location")] = entity.SyntheticLocationId.ToString();

			if (entity.SyntheticLocationName != null)
				dstPolicySettings[BuildPolicyName("LocationName")] = entity.SyntheticLocationName;

			// NodeType and SpanNodeToServerOffset are written unconditionally, using their default
			// ToString text.
			dstPolicySettings[BuildPolicyName("NodeType")] = entity.SyntheticNetworkType.ToString();

			dstPolicySettings[BuildPolicyName("SpanNodeToServerOffset")] = entity.SpanNodeToServerOffset.ToString();

			dstPolicySettings[BuildPolicyName("RequireSecureCoreCommunications")] = entity.SyntheticLocationBitFlags.HasFlag(Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags.SecureCoreCommunications).ToString().ToLower();
		}

        protected virtual void MapToTestMonitorsPolicy(IDictionary<string, string> dstPolicySettings, ISyntheticNodeConfigurationData entity)
        {
			// Map TestMonitorsPolicy:
			var policySectionPrefix = ((IPolicyInternals)TestMonitorsPolicy).PolicySectionPrefix;
			String BuildPolicyName(string policyName) => policySectionPrefix + policyName;

            var monitorSetsTable = new Dictionary<MonitorSetId, MonitorSet>();
            // With no monitor sets, nothing is written for this section, so MonitorSetsObjectTable
            // stays absent.
            if (entity.MonitorSets != null && entity.MonitorSets.Count > 0)
            {
                foreach (var ms in entity.MonitorSets)
                {
                    var monitorsSetIndex = new MonitorSetId((byte)ms.GroupNumber);
                    // Each monitor set gets an empty test type exclusion list.
                    IReadOnlyList<string> testTypeExclusions = new List<string>();
                    var monitorSetValue = new MonitorSet(
                        ms.ChangeDate,
                        ms.Flags,
                        ms.IsActive,
                        ms.JobsPerCore,
                        testTypeExclusions,
                        ms.Name,
                        monitorsSetIndex
                    );
                    // Two monitor sets with the same group number produce the same key, and Add
                    // then throws ArgumentException.
                    monitorSetsTable.Add(monitorsSetIndex, monitorSetValue);
                }

                // The table becomes comma-joined "key=value" pairs, using the ToString of
                // MonitorSetId and MonitorSet, in the dictionary's enumeration order.
                var monitorSetsTableString =
                    String.Join(
                        ",",
                        from d in monitorSetsTable
                        select $"{d.Key}={d.Value}"
                    )
                ;
                dstPolicySettings[BuildPolicyName("MonitorSetsObjectTable")] = monitorSetsTableString;
            }
        }
    }
}
