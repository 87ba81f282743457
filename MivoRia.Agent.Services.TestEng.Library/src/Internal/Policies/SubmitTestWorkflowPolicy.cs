/*
 * Holds the settings that govern test workflow submission and turns raw configuration strings into
 * their typed values. The three properties start from the shared defaults in the nested Default
 * class, and the base Policy calls the conversion override with a property name and string value.
 * Two names get custom parsing: the deactivated monitor list, split on commas, and the capacity
 * table, parsed from "key=value" pairs. Any other property, including the CPU cap, goes to the
 * base conversion.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Foundation.Policy;


    /// <summary>
    /// Policy for submitting test workflows: deactivated monitor ids, per-monitor-set capacity and
    /// a CPU count cap.
    /// </summary>
    internal class SubmitTestWorkflowPolicy
        : Policy, ISubmitTestWorkflowPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Starts as the shared empty list. A configured value reaches this property through the
        /// comma split in the conversion override, with blanks trimmed and empty items dropped.
        /// </summary>
        public IReadOnlyList<string> DeactivatedTestMonitorIdsList { get; protected set; } =
            Default.DeactivatedTestMonitorIdsList;

        public IReadOnlyDictionary<MonitorSetId, uint> MonitorSetsCapacityTable { get; protected set; } =
            Default.MonitorSetsCapacityTable;

        /// <summary>
        /// The int constant 10 converts implicitly to uint because it is a non-negative
        /// compile-time constant.
        /// </summary>
        public uint MaxAllowedCpuCount { get; protected set; } = Default.MaxAllowedCpuCount;

        #endregion [ Interfaces ]

        #region [ Init ]

        /// <summary>
        /// Takes no settings of its own and hands both dependencies straight to the base Policy.
        /// </summary>
        public SubmitTestWorkflowPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(
                systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Auxiliary ]

        /// <summary>
        /// Custom parsing for MonitorSetsCapacityTable. Every other property goes to the base
        /// conversion.
        /// </summary>
        protected override (bool Success, object ConvertedValue, string FailureDetails) TryConvertConfigSettingToPolicyPropertyType(
            string propName,
            Type propType,
            string value)
        {
            // comma-separated monitor ids (URI schemes), read the way CoreServersListsPolicy reads its lists
            if (propName == nameof(DeactivatedTestMonitorIdsList))
                return (true, value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), null);

            // This branch always returns its own result and never falls through to the base
            // conversion, whether parsing succeeds or fails.
            if (propName ==
                nameof(MonitorSetsCapacityTable))
            {
                var isSuccess = false;

                string errorInfoMessage = null;

                IReadOnlyDictionary<MonitorSetId, uint> convertedSetting = null;

                try
                {
                    // An empty or whitespace-only setting counts as success and yields the empty
                    // default table, not an error.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Segments that do not split into exactly two non-empty parts are skipped
                        // silently rather than failing. For example, "1=20,2=,x,3=4=5" keeps only
                        // 1→20: "2=" gives one part, "x" gives one part and "3=4=5" gives three.
                        // The capacity is parsed from the second part of the original segment,
                        // which is the same text as parts[1].
                        Type converterKeyType =
                            typeof(MonitorSetId);

                        // Format is "key=value" pairs separated by commas. For example "1=20,2=5"
                        // gives two entries with capacities 20 and 5. Empty segments from ",," are
                        // dropped.
                        convertedSetting =
                            value.Split(
                                    ',',
                                    StringSplitOptions.RemoveEmptyEntries)
                                .Select(
                                    capEntry =>
                                        new
                                        {
                                            original = capEntry,
                                            parts = capEntry.Split(
                                                '=',
                                                StringSplitOptions.RemoveEmptyEntries)
                                        })
                                .Where(
                                    e =>
                                        e.parts.Length ==
                                        2)
                                .Select(
                                    e =>
                                        new
                                        {
                                            e.original,
                                            monitorSet = (MonitorSetId)TypeDescriptor.GetConverter(converterKeyType)
                                                .ConvertFromInvariantString(
                                                    e.parts[0])
                                        })
                                .Select(
                                    e =>
                                        new
                                        {
                                            e.original,
                                            e.monitorSet,
                                            capValue = uint.Parse(
                                                e.original.Split(
                                                        '=',
                                                        StringSplitOptions.RemoveEmptyEntries)[1])
                                        })
                                .Select(
                                    e =>
                                        KeyValuePair.Create(
                                            e.monitorSet,
                                            e.capValue))
                                .ToDictionary(
                                    kvp_ =>
                                        kvp_.Key,
                                    kvp_ =>
                                        kvp_.Value);
                    }
                    else
                    {
                        // Inside this branch propName is always MonitorSetsCapacityTable, so the
                        // first case applies and a blank setting yields the same shared empty
                        // dictionary instance as the property default.
                        switch (propName)
                        {
                            case nameof(MonitorSetsCapacityTable):
                                convertedSetting = Default.MonitorSetsCapacityTable;
                                break;
                            default:
                                break;
                        }
                    }

                    // Reached only when every kept entry converted. Any caught exception leaves
                    // isSuccess false and convertedSetting null.
                    isSuccess = true;
                }
                catch (NotSupportedException e)
                {
                    // Each message embeds the whole exception through its ToString text, so the
                    // caller sees the exception type, message and stack trace. A duplicate key
                    // makes ToDictionary throw ArgumentException, which none of these catch
                    // clauses handle, so that exception leaves the method.
                    errorInfoMessage = $"Unable to convert key entry part to {nameof(MonitorSetId)}: {e}";
                }
                catch (FormatException e)
                {
                    // Raised by uint.Parse for a non-numeric capacity such as "1=abc", or for a
                    // negative one such as "1=-5".
                    errorInfoMessage = $"Unable to convert a value entry part to uint type: {e}";
                }
                catch (OverflowException e)
                {
                    // Raised by uint.Parse when the capacity is numeric but above uint.MaxValue,
                    // for example "1=4294967296".
                    errorInfoMessage = $"Value entry part overflows uint type: {e}";
                }

                // On failure the caller gets the error message and a null setting.
                return (Success: isSuccess,
                    ConvertedSetting: convertedSetting,
                    ConvertionErrorInfoMessage: errorInfoMessage);
            }

            // Reached for every property name other than the two handled above, so
            // MaxAllowedCpuCount is parsed by the base conversion using propType.
            return base.TryConvertConfigSettingToPolicyPropertyType(
                propName,
                propType,
                value);
        }

        #endregion [ Auxiliary ]

        #region [ Defaults ]

        /// <summary>
        /// Holds the fallback values used as property initializers. The blank-setting path in the
        /// capacity parser reuses the same dictionary instance.
        /// </summary>
        private static class Default
        {
            /// <summary>
            /// Default cap of 10 CPUs.
            /// </summary>
            public const int MaxAllowedCpuCount = 10;

            /// <summary>
            /// Shared empty default instances, so no monitor is deactivated and no set has a
            /// capacity entry unless configured.
            /// </summary>
            public static readonly IReadOnlyList<string> DeactivatedTestMonitorIdsList = new List<string>();

            public static readonly IReadOnlyDictionary<MonitorSetId, uint> MonitorSetsCapacityTable =
                new Dictionary<MonitorSetId, uint>();
        }

        #endregion [ Defaults ]
    }
}
