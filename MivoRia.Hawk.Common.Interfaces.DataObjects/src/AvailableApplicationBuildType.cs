using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// This enum represents data model for all the following enums: 
    /// AvailableSyntheticNodeBuildType
    /// </summary>
    [ProtoContract()]
    public enum AvailableApplicationBuildType
    {
        /// <summary>
        /// Indicates a debug build type of a specific application.
        /// The in-debug version of the application will be used.
        /// </summary>
        [ProtoEnum()]
        Debug = 1,

        /// <summary>
        /// Indicates a release build type of a specific application.
        /// The in-release version of the application will be used.
        /// </summary>
        [ProtoEnum()]
        Release = 2,
    }
}
