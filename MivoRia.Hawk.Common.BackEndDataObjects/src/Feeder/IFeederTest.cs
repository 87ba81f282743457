/*
 * Contract for a test as the feeder sees it, joining the light advanced-settings flags, active
 * state and run settings. It exposes identity and description (id, name, description, labels, URL,
 * test and display type, user agent), ownership (division, product, folder), scheduling (start and
 * end time, schedule and maintenance schedule ids) and the synthetic locations and location groups
 * it uses.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederTest : IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings
	{
		/// <summary>
		/// Both dictionaries are keyed by synthetic location id: this one maps to a bool, the next
		/// to the full location object.
		/// </summary>
		IDictionary<short, bool> DictionarySyntheticLocationIds { get; }
		IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations { get; }
		AvailableDisplayTestType DisplayTestType { get; set; }
		int DivisionId { get; set; }
		AvailableUserAgentType EmulatedPlusUserAgentTypeId { get; set; }
		DateTime ChangeDate { get; set; }
		DateTime EndTime { get; set; }
		long Id { get; set; }
		bool IsActiveActual { get; }
		bool IsEnabledForPingAnyOnly { get; }
		bool IsEnabledForTraceRouteAnyOnly { get; }
		IList<int> ListSyntheticLocationGroupIds { get; }
		int MaintenanceScheduleId { get; set; }
		string Name { get; set; }
		string Description { get; set; }
		List<FeederLabel> Labels { get; set; }
        int ProductId { get; set; }
        DateTime StartTime { get; set; }
		int TestFolderId { get; set; }
		ITestRunSettings TestRunSettings { get; }
		int TestScheduleId { get; set; }
		AvailableTestType TestType { get; set; }
		string Url { get; set; }
		bool UtilizeAdvancedSettingParent { get; }
		bool UtilizeScheduleSettingParent { get; }
		bool IsMonitorTypeTargeted(byte monitorTypeId);
	}
}
