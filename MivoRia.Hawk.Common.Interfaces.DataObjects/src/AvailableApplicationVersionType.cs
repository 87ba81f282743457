using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents a list of versions that can be used to distinguish which version of a 
    /// specific application/assembly is to be used.
    /// </summary>
    [ProtoContract]
    public enum AvailableApplicationVersionType : byte
    {
        /// <summary>
        /// Indicates the stable version of the application/assembly.
        /// </summary>
        [ProtoEnum]
        Stable = 1,

        /// <summary>
        /// Indicates the preview version of the application/assembly.
        /// </summary>
        [ProtoEnum]
        Preview = 2,

        /// <summary>
        /// Indicates that a specific version will be used and therefore one must specify
        /// the version string in the specific version string parameter.
        /// </summary>
        [ProtoEnum]
        Specific = 3,
        // members the BackEndDataObjects code (022/084) uses
        Internet = 4,
        LatestSnapshot = 5,
        PreviousStable = 6,
        ResolveIfPossible = 7,
        // names used by the Hawk synthetic library (009)
        MivoriaChromePrimary = Stable, MivoriaChromeSecondary = Preview, MivoriaChromeTertiary = PreviousStable,
        // names used by the Hawk synthetic library (009)
        Other = 8
    }
}
