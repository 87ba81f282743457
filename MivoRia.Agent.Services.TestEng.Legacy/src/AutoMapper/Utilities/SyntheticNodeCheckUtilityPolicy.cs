/*
 * Holds the list of monitor types named by the DebugOnErrorMigratedMonitors setting. AddParameters
 * registers the setting, whose setter writes a static string, and each new instance parses that
 * string into DebugOnErrorMigratedMonitorList when it is constructed. The setting must be applied
 * before construction, since the list is not rebuilt when the string changes later.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    internal class SyntheticNodeCheckUtilityPolicy : ISyntheticNodeCheckUtilityPolicy
    {
        private const char _listSeparator = ',';
        private const string ParameterDebugOnErrorMigratedMonitors =
            "DebugOnErrorMigratedMonitors";

        private const string ParameterDebugOnErrorMigratedMonitorsDescription =
            "Specifies the list of monitors which are migrated to Harmony to run DebugOnError.";

        private static class Defaults
        {
            // This will prevent runtime crash in case the setting is not written in config file.
            public static readonly string DebugOnErrorMigratedMonitors = string.Empty;
        }

        private static readonly string ParameterDebugOnErrorMigratedMonitorsDefault =
            Defaults.DebugOnErrorMigratedMonitors;

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new StringConfigParameter(
                    ParameterDebugOnErrorMigratedMonitors,
                    ParameterDebugOnErrorMigratedMonitorsDescription,
                    ParameterDebugOnErrorMigratedMonitorsDefault,
                    ConfigParameter.InputTypes.All,
                    p => DebugOnErrorMigratedMonitors = p)
                .AddTo(parameters);
        }

        /// <summary>
        /// Splits the setting on commas, drops empty pieces and trims each one, then keeps the
        /// pieces that Enum.TryParse accepts. Unknown names are skipped without error, and
        /// duplicates are kept. For " A, ,B" the pieces are "A" and "B". Enum.TryParse here is
        /// case-sensitive and also accepts numeric strings.
        /// </summary>
        private static IList<AvailableMonitorType> GetMigratedDebugOnErrorMonitorList(string debugOnErrorMonitorsList)
        {
            var debugOnErrorMonitors = new List<AvailableMonitorType>();

            // Return empty list if an empty list of monitors is provided
            if (string.IsNullOrWhiteSpace(debugOnErrorMonitorsList)) return debugOnErrorMonitors;

            var debugOnErrorMonitorItems = debugOnErrorMonitorsList.Split(
                _listSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            if (debugOnErrorMonitorItems.Length > 0)
            {
                foreach (var item in debugOnErrorMonitorItems)
                {
                    if (Enum.TryParse<AvailableMonitorType>(item, out var monitorType)) debugOnErrorMonitors.Add(monitorType);
                }
            }

            return debugOnErrorMonitors;
        }

        protected static string DebugOnErrorMigratedMonitors { get; private set; } = ParameterDebugOnErrorMigratedMonitorsDefault;


        /// <summary>
        /// Built from the static string at construction, so a null or whitespace setting yields an
        /// empty list.
        /// </summary>
        public IList<AvailableMonitorType> DebugOnErrorMigratedMonitorList { get; protected set; } =
            GetMigratedDebugOnErrorMonitorList(DebugOnErrorMigratedMonitors);
    }
}
