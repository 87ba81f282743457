using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Indicates the type of configuration to use for a specific environment.
    /// </summary>
    [ProtoContract]
    public enum AvailableApplicationConfigurationType : int
    {
        /// <summary>
        /// Indicates use a configuration that is suitable for development.
        /// </summary>
        [ProtoEnum]
        Development = 1,

        /// <summary>
        /// Indicates a configuration used for QA.
        /// </summary>
        [ProtoEnum]
        QA = 2,

        /// <summary>
        /// Indicates use of staging configuration.
        /// </summary>
        [ProtoEnum]
        Staging = 3,

        /// <summary>
        /// Indicates the use of production configuration.
        /// </summary>
        [ProtoEnum]
        Production = 4,
    }
}
