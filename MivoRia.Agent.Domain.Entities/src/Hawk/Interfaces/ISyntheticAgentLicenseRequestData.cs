/*
 * Describes a license request carrying license text, MAC address and machine name, each a string
 * under keys 'l', 'mac' and 'mn' with no omit flag on the read side.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    public interface ISyntheticAgentLicenseRequestData : ISerializable
    {
        [FromSerialization(Name = "l")]
        string License { get; }

        [FromSerialization(Name = "mac")]
        string MACAddress { get; }

        [FromSerialization(Name = "mn")]
        string MachineName { get; }

        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    public interface ISyntheticAgentLicenseRequestDataMutable
    {
        /// <summary>
        /// Each string in the settable twin declares a string default in its attribute, and Version
        /// defaults to 1.
        /// </summary>
        [FromMutableSerialization(Name = "l", Default = "")]
        string License { get; set; }

        [FromMutableSerialization(Name = "mac", Default = "")]
        string MACAddress { get; set; }

        [FromMutableSerialization(Name = "mn", Default = "")]
        string MachineName { get; set; }

        [FromMutableSerialization(Name = "v", Default = (byte)1)]
        byte Version { get; set; }
    }
}
