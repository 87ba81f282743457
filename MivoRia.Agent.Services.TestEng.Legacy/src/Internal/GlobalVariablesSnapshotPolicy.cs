/*
 * Policy settings for global-variable snapshot logging: whether it is on, a retention cap in
 * megabytes (512 by default) and the folder that holds the snapshots. Defaults come from the
 * private Default class, and the folder defaults to a path under the service data directory.
 */
using System;
using System.IO;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	internal class GlobalVariablesSnapshotPolicy : Policy, IGlobalVariablesSnapshotPolicy
	{
		#region Properties
		public bool EnableSnapshotLogging { get; private set; } = Default.EnableSnapshotLogging;

		public uint MaxRetentionMegaBytes { get; private set; } = Default.MaxRetentionMegaBytes;

		public string Location { get; private set; }

		#endregion

		#region Private classes

		/// <summary>
		/// Attributes in this class replicate the policy attributes and are used to initialize the properties of the policy.
		/// </summary>
		private static class Default
		{
			public const bool EnableSnapshotLogging = false;
			public const uint MaxRetentionMegaBytes = 512;
			public static string GetLocation(IApplicationDirectoriesPolicy applicationDirectoriesPolicy)
			{
				// E.g. a data directory D gives D/Logs/GlobalVariablesSnapshots, joined with the
				// platform's separator.
				return Path.Combine(applicationDirectoriesPolicy.ServiceDataDirectory, "Logs", "GlobalVariablesSnapshots");
			}
		}
		#endregion

		//---
		public GlobalVariablesSnapshotPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IApplicationDirectoriesPolicy
			applicationDirectoriesPolicy)
			: base(systemPolicy, policyDictionary)
		{
			// Checked first because the default Location depends on it; Location gets its default
			// before PopulateProperties runs.
			ArgumentNullException.ThrowIfNull(applicationDirectoriesPolicy, nameof(applicationDirectoriesPolicy));

			// Initializing properties from the policy attributes
			Location = Default.GetLocation(applicationDirectoriesPolicy);
			PopulateProperties();
		}
	}
}
