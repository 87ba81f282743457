/*
 * Extends PingTest with per-hop probing options. Each option is a public auto-property, and
 * explicit ITraceRouteTestMutable members forward to it, so both views share one value.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class TraceRouteTest : PingTest, ITraceRouteTest, ITraceRouteTestMutable
{
    /// <summary>
    /// Leaves every added option at its default: zero, false, or null for EcnValue.
    /// </summary>
    public TraceRouteTest() { }

    public byte DscpValue { get; set; }
    public bool DoNotRunAdditionalPings { get; set; }
    /// <summary>
    /// Nullable, so null stays distinct from an explicit value of 0.
    /// </summary>
    public sbyte? EcnValue { get; set; }
    public ushort LastHopPingAttempts { get; set; }
    public ushort PingsPerHop { get; set; }
    public ushort MaxContinuousHopFails { get; set; }

    #region ITraceRouteTestMutable
    byte ITraceRouteTestMutable.DscpValue { get => DscpValue; set => DscpValue = value; }
    bool ITraceRouteTestMutable.DoNotRunAdditionalPings { get => DoNotRunAdditionalPings; set => DoNotRunAdditionalPings = value; }
    sbyte? ITraceRouteTestMutable.EcnValue { get => EcnValue; set => EcnValue = value; }
    ushort ITraceRouteTestMutable.LastHopPingAttempts { get => LastHopPingAttempts; set => LastHopPingAttempts = value; }
    ushort ITraceRouteTestMutable.PingsPerHop { get => PingsPerHop; set => PingsPerHop = value; }
    ushort ITraceRouteTestMutable.MaxContinuousHopFails { get => MaxContinuousHopFails; set => MaxContinuousHopFails = value; }
    #endregion
}
