/*
 * Describes a license response. It holds an optional hashed copy of accepted license data as
 * bytes, plus separate license and scheduler status codes of the same AvailableSchedulerStatusCode
 * type, with version default 1.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface ISyntheticAgentLicenseResponseData : ISerializable
    {
        /// <summary>
        /// A nullable byte array that the read side flags CanOmitInIString, while the settable twin
        /// declares no omit flag for it.
        /// </summary>
        [FromSerialization(Name = "h", CanOmitInIString = true)]
        byte[]? AcceptedLicenseDataHashed { get; }
        
        [FromSerialization(Name = "l")]
        AvailableSchedulerStatusCode LicenseStatusCode { get; }

        [FromSerialization(Name = "s")]
        AvailableSchedulerStatusCode SchedulerStatusCode { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface ISyntheticAgentLicenseResponseDataMutable
    {
        [FromMutableSerialization(Name = "h")]
        byte[]? AcceptedLicenseDataHashed { get; set; }

        /// <summary>
        /// Both status codes default to the same enum value, written as a cast from the integer 10
        /// rather than a named member.
        /// </summary>
        [FromMutableSerialization(Name = "l", Default = (AvailableSchedulerStatusCode)10)]
        AvailableSchedulerStatusCode LicenseStatusCode { get; set; }

        [FromMutableSerialization(Name = "s", Default = (AvailableSchedulerStatusCode) 10)]
        AvailableSchedulerStatusCode SchedulerStatusCode { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte)1)]
        byte Version { get; set; }
    }
}
