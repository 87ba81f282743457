/*
 * Turns a synthetic node configuration entity into a flat dictionary of policy settings. Each key
 * is the core servers list policy's section prefix followed by a setting name. MapEntity rejects a
 * null entity, builds a fresh dictionary and lets the virtual MapToCoreServersListPolicy fill it,
 * so subclasses can add more sections to the same dictionary.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	internal class SyntheticNodeConfigurationDataEntityMapper : ISyntheticNodeConfigurationDataEntityMapper
	{
		protected ICoreServersListsPolicy CoreServersListsPolicy { get; }
		protected ICoreServersPolicy CoreServersPolicy { get; }

		public SyntheticNodeConfigurationDataEntityMapper(ICoreServersListsPolicy coreServersListPolicy, ICoreServersPolicy coreServersPolicy)
		{
			CoreServersListsPolicy = coreServersListPolicy;
			CoreServersPolicy = coreServersPolicy;
		}

		public virtual IReadOnlyDictionary<string, string> MapEntity(ISyntheticNodeConfigurationData entity)
		{
			if (entity == null) throw new ArgumentNullException(nameof(entity));
			var dstPolicySettings = new Dictionary<string, string>();

			MapToCoreServersListPolicy(dstPolicySettings, entity);

			return dstPolicySettings;
		}

		/// <summary>
		/// The policy object must also implement IPolicyInternals, because the cast that reads its
		/// prefix throws otherwise.
		/// </summary>
		protected virtual void MapToCoreServersListPolicy(Dictionary<string, string> dstPolicySettings, ISyntheticNodeConfigurationData entity)
		{
			// Map CoreServerListPolicy:
			var policySectionPrefix = ((IPolicyInternals)CoreServersListsPolicy).PolicySectionPrefix;
			String BuildPolicyName(string policyName) => policySectionPrefix + policyName;

			// Null URLs are skipped rather than written, so the result holds only the servers the
			// entity supplies; an empty string is still written.
			if (entity.CaptureServerUrl != null)
				dstPolicySettings[BuildPolicyName("CaptureServersList")] = entity.CaptureServerUrl;

			if (entity.DataCenterCaptureServerUrl != null)
				dstPolicySettings[BuildPolicyName("DataCenterCaptureServersList")] = entity.DataCenterCaptureServerUrl;

			if (entity.LogServerUrl != null)
				dstPolicySettings[BuildPolicyName("LogServersList")] = entity.LogServerUrl;

			if (entity.ScheduleServerUrl != null)
				dstPolicySettings[BuildPolicyName("ScheduleServersList")] = entity.ScheduleServerUrl;
		}
	}
}
