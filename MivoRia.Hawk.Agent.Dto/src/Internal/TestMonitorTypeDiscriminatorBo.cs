/*
 * Reduces a combined set of monitor type flags to a list of single enum values. It first strips
 * the add-on test monitors and the Backbone non-test monitors. If no other flag remains, it falls
 * back to the original flags. It then walks every enum value and keeps each non-None value whose
 * bits are all set in that result. The list follows the order of Enum.GetValues, which is sorted
 * by underlying value, so a caller taking the first entry gets the lowest-valued match.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Dto.Internal
{
    internal class TestMonitorTypeDiscriminatorBo : ITestMonitorTypeDiscriminatorBo
    {
        /// <summary>
        /// These flags are dropped whenever any flag outside this group and the non-test group is
        /// also present.
        /// </summary>
        const AvailableMonitorTypeFlags TempAddOnTestMonitors =
                AvailableMonitorTypeFlags.Ping |
                AvailableMonitorTypeFlags.Traceroute |
                AvailableMonitorTypeFlags.DnsTraceroute |
                AvailableMonitorTypeFlags.PingAdvanced |
                AvailableMonitorTypeFlags.TracerouteAdvanced |
                AvailableMonitorTypeFlags.PingTrace |
                AvailableMonitorTypeFlags.UkTraceroute |
                AvailableMonitorTypeFlags.AdvancedUdp;

        const AvailableMonitorTypeFlags TempNonTestMonitors = AvailableMonitorTypeFlags.Backbone | AvailableMonitorTypeFlags.BackboneWebSocket;
        const AvailableMonitorTypeFlags TempNoMonitorFlags = AvailableMonitorTypeFlags.None;

        public TestMonitorTypeDiscriminatorBo()
        {

        }

        public IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags, MonitorSetId monitorSet)
        {
            //if all flags are excluded that implies that only the new add on monitors are present
            var tempMonitorFlags = TempFilterAddOnMonitors(monitorFlags);

            //get the remaining monitor types
            return GetMonitorTypes(tempMonitorFlags);
        }

        protected virtual AvailableMonitorTypeFlags TempFilterAddOnMonitors(AvailableMonitorTypeFlags monitorFlags)
        {
            // Example: Ping | Dns leaves Dns, so only Dns is listed, while Ping alone leaves
            // nothing and falls through to the original flags.
            var tempFilter = monitorFlags & ~(TempAddOnTestMonitors | TempNonTestMonitors | TempNoMonitorFlags); //remove all these monitors and get successive
            if (tempFilter != AvailableMonitorTypeFlags.None)
            {
                return tempFilter;
            }

            // The fallback means input holding only add-on or Backbone flags still yields those
            // types instead of an empty list.
            return monitorFlags;
        }

        protected virtual IList<AvailableMonitorTypeFlags> GetMonitorTypes(AvailableMonitorTypeFlags monitorBitFlags)
        {
            IList<AvailableMonitorTypeFlags> monitorTypes = new List<AvailableMonitorTypeFlags>();

            // Composite values and None are also walked; None is skipped because HasFlag(0) is always
            // true, and a composite matches when all its bits are set.
            foreach(AvailableMonitorTypeFlags flagType in Enum.GetValues(typeof(AvailableMonitorTypeFlags)))
            {
                if(flagType != AvailableMonitorTypeFlags.None && IsMonitorTypeTargeted(monitorBitFlags, flagType))
                {
                    monitorTypes.Add(flagType);
                }
            }

            return monitorTypes;
        }

        protected virtual bool IsMonitorTypeTargeted(AvailableMonitorTypeFlags incomingMonitorTypes, AvailableMonitorTypeFlags expectedMonitorType)
        {
            // HasFlag is true only when every bit of the expected value is also set in the
            // incoming flags.
            return incomingMonitorTypes.HasFlag(expectedMonitorType);
        }
    }
}
