/*
 * Describes one failed probe: its Index and an AvailablePingErrorCode status, under keys 'in',
 * 'fs' and 'v'. The settable form defaults Index to -1, Status to NoError (cast through
 * StatusCast) and Version to 1. The 'fs' key and the NoError default match
 * IPingData.FailureStatus.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface IPingProbeFailureData : ISerializable
    {
        [FromSerialization(Name = "in")]
        short Index { get; }

        [FromSerialization(Name = "fs")]
        AvailablePingErrorCode Status { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface IPingProbeFailureDataMutable
    {
        [FromMutableSerialization(Name = "in", Default = (short)-1)]
        short Index { get; set; }

        [FromMutableSerialization(Name = "fs", Default = AvailablePingErrorCode.NoError, CastProperty = "StatusCast")]
        AvailablePingErrorCode Status { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte)1)]
        byte Version { get; set; }
    }
}
