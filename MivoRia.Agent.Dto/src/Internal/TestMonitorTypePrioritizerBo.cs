/*
 * Orders a combination of monitor-type flags into a list that starts with the primary test monitor
 * and continues with each remaining add-on flag as a separate entry. The primary monitor is found
 * by removing progressively smaller groups of add-on flags until some bits are left. The steps are
 * protected virtual so that subclasses can change how the primary is chosen, how the list is
 * ordered or how flags are matched.
 */
namespace MivoRia.Agent.Dto.Internal;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;

using System;
using System.Collections.Generic;

internal class TestMonitorTypePrioritizerBo : ITestMonitorTypePrioritizerBo
{
  protected const AvailableMonitorTypeFlags AddOnTestMonitors = (AvailableMonitorTypeFlags)4432951528192L;

  protected const AvailableMonitorTypeFlags AddOnTracerouteMonitors = (AvailableMonitorTypeFlags)4432943137280L;

  protected const AvailableMonitorTypeFlags AllAddOnTestMonitors = AddOnTestMonitors | AddOnTracerouteMonitors | SecondaryAddOnTestMonitors;
  protected const AvailableMonitorTypeFlags NoMonitors = (AvailableMonitorTypeFlags)0;
  protected const AvailableMonitorTypeFlags NonTestMonitors = (AvailableMonitorTypeFlags)131074L;
  protected const AvailableMonitorTypeFlags SecondaryAddOnTestMonitors = (AvailableMonitorTypeFlags)4294967296L;

  public IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags)
  {
    var primaryTestMonitor = GetPrimaryTestMonitor(monitorFlags);
    // Add-ons are the bits that belong neither to the primary monitor nor to the non-test
    // monitors. When the primary falls back to the whole input, this set is empty.
    var test = monitorFlags & ~(primaryTestMonitor | NonTestMonitors);
    var prioritizedList = GetOrderedMonitorTypesList(primaryTestMonitor, test);
    return prioritizedList;
  }

  protected virtual IList<AvailableMonitorTypeFlags> GetOrderedMonitorTypesList(AvailableMonitorTypeFlags primaryTest, AvailableMonitorTypeFlags addOnTestMonitors)
  {
    // The primary is added even when it is zero. For example, an input of 0 gives a primary of 0
    // and no add-ons, so the result is a list containing only 0.
    var prioritizedList = new List<AvailableMonitorTypeFlags> { primaryTest };
    // Add-ons follow enum declaration order, so reordering the enum changes priority; the
    // zero-valued None matches HasFlag for any input, so it is skipped.
    foreach (AvailableMonitorTypeFlags flag in Enum.GetValues<AvailableMonitorTypeFlags>().Distinct())
    {
      if (flag != NoMonitors && IsMonitorTypeTargeted(addOnTestMonitors, flag))
        prioritizedList.Add(flag);
    }

    return prioritizedList;
  }

  protected virtual AvailableMonitorTypeFlags GetPrimaryTestMonitor(AvailableMonitorTypeFlags monitorFlags)
  {
    // Flags outside every add-on group are preferred first; each later step allows one more add-on
    // group. For example, an input holding only secondary add-on bits and non-test bits leaves 0
    // after the first three steps, so the primary becomes the entire input.
    var primaryTestFlags = monitorFlags & ~(AllAddOnTestMonitors | NonTestMonitors);
    if (primaryTestFlags == 0)
      primaryTestFlags = monitorFlags & ~(AddOnTracerouteMonitors | SecondaryAddOnTestMonitors | NonTestMonitors);
    if (primaryTestFlags == 0)
      primaryTestFlags = monitorFlags & ~(SecondaryAddOnTestMonitors | NonTestMonitors);
    if (primaryTestFlags == 0)
      primaryTestFlags = monitorFlags;

    return primaryTestFlags;
  }

  protected virtual bool IsMonitorTypeTargeted(AvailableMonitorTypeFlags incomingMonitorTypes, AvailableMonitorTypeFlags expectedMonitorType)
  {
    // HasFlag needs every bit of the expected value, so an enum member with several bits matches
    // only when the add-on set contains all of them.
    return incomingMonitorTypes.HasFlag(expectedMonitorType);
  }
}
