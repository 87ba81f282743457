/*
 * Reduces a site's monitor flags to the individual flag values a request should target.
 * GetPrioritizedMonitorTypes first clears two fixed bit masks, keeping the original flags if that
 * leaves nothing. It then expands what remains into each distinct non-None enum value whose bits
 * are all present. Each step is virtual, so a subclass can change filtering or matching
 * separately.
 */
namespace MivoRia.Agent.Dto.Internal
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Dto.Interfaces;
    using System;
    using System.Collections.Generic;

    internal class TestMonitorTypeDiscriminatorBo : ITestMonitorTypeDiscriminatorBo
    {
        /// <summary>
        /// These masks are built from raw numbers. Their bits are removed from the input before
        /// expansion, unless nothing else is set.
        /// </summary>
        private const AvailableMonitorTypeFlags TempAddOnTestMonitors =
            (AvailableMonitorTypeFlags)39199985408L;

        private const AvailableMonitorTypeFlags TempNonTestMonitors =
            (AvailableMonitorTypeFlags)131074L;

        private const AvailableMonitorTypeFlags TempNoMonitorFlags =
            AvailableMonitorTypeFlags.None;

        public TestMonitorTypeDiscriminatorBo()
        {
        }

        /// <summary>
        /// Takes in the bit flags of the incoming site and outputs
        /// what bit flags of TestMonitorTypes the request should be targeted against
        /// </summary>
        public IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags)
        {
            AvailableMonitorTypeFlags filtered = TempFilterAddOnMonitors(monitorFlags);
            return GetMonitorTypes(filtered);
        }

        protected virtual AvailableMonitorTypeFlags TempFilterAddOnMonitors(AvailableMonitorTypeFlags monitorFlags)
        {
            // For example, if the input holds one bit inside these masks and one outside them,
            // only the outside bit survives.
            AvailableMonitorTypeFlags tempFlags = monitorFlags & ~(TempAddOnTestMonitors | TempNonTestMonitors);
            // If every set bit was masked, or the input is None, the unfiltered input is used.
            // This means masked types are still targeted rather than none.
            if (tempFlags != TempNoMonitorFlags)
            {
                return tempFlags;
            }
            else
            {
                return monitorFlags;
            }
        }

        protected virtual IList<AvailableMonitorTypeFlags> GetMonitorTypes(AvailableMonitorTypeFlags monitorBitFlags)
        {
            IList<AvailableMonitorTypeFlags> monitorTypes = new List<AvailableMonitorTypeFlags>();

            // GetValues returns values sorted by unsigned magnitude, and Distinct keeps that
            // order, so lower bits come first. Distinct also drops aliases that share a value.
            foreach (object monitorType in Enum.GetValues<AvailableMonitorTypeFlags>().Distinct())
            {
                if ((AvailableMonitorTypeFlags)monitorType != AvailableMonitorTypeFlags.None && IsMonitorTypeTargeted(monitorBitFlags, (AvailableMonitorTypeFlags)monitorType))
                {
                    monitorTypes.Add((AvailableMonitorTypeFlags)monitorType);
                }
            }

            return monitorTypes;
        }

        protected virtual bool IsMonitorTypeTargeted(AvailableMonitorTypeFlags incomingMonitorTypes, AvailableMonitorTypeFlags expectedMonitorType)
        {
            // HasFlag is true for a zero value, so GetMonitorTypes skips None; a combined enum
            // member is listed only when all its bits are set.
            return incomingMonitorTypes.HasFlag(expectedMonitorType);
        }
    }
}
