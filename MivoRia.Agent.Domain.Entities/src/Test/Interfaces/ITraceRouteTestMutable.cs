/*
 * Settable counterpart of ITraceRouteTest, built on IPingTestMutable, with the same six members
 * and no attributes.
 */
namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface ITraceRouteTestMutable : IPingTestMutable
{
    byte DscpValue { get; set; }
    bool DoNotRunAdditionalPings { get; set; }
    sbyte? EcnValue { get; set; }
    ushort LastHopPingAttempts { get; set; }
    ushort PingsPerHop { get; set; }
    ushort MaxContinuousHopFails { get; set; }
}
