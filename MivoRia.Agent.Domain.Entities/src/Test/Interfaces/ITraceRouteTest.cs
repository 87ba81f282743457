/*
 * Extends IPingTest with trace-route options read from ISyntheticNodeTest: DSCP and ECN values,
 * per-hop and last-hop ping counts, a flag about additional pings, and a limit on consecutive
 * failing hops.
 */
#region Using Directives

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ITraceRouteTest : IPingTest
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName="DscpValue")]
    [CpUnit(Unit = GeneralUnits.Byte)]
    byte DscpValue { get; }

    /// <summary>
    /// The only member here without a mapping attribute.
    /// </summary>
    bool DoNotRunAdditionalPings { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "EcnValue")]
    [CpUnit(Unit = GeneralUnits.Byte)]
    sbyte? EcnValue { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "LastHopProbeCount")]
    [CpUnit(Unit = GeneralUnits.Count)]
    ushort LastHopPingAttempts { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingsPerHop")]
    [CpUnit(Unit = GeneralUnits.Count)]
    ushort PingsPerHop { get; }

    /// <summary>
    /// Exposed as MaxContinuousHopFails but mapped from ThresholdForContinuousFailingHops.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ThresholdForContinuousFailingHops")]
    [CpUnit(Unit = GeneralUnits.Count)]
    ushort MaxContinuousHopFails { get; }
}
