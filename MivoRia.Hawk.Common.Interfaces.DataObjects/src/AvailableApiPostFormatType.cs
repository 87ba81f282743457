using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Describes the available post formats used by the code behind entities to determine the semantics of the posted data.
    /// </summary>
    [ProtoContract]
    public enum AvailableApiPostFormatType : int
    {
        /// <summary>
        /// Indicates an absence of a specific selection. The default processor will be used for this type.
        /// Only used for backward compatibility - Net Admins are requested to provide a post format type for future compatibility.
        /// </summary>
        [ProtoEnum]
        None = 0,

        /// <summary>
        /// Indicates the post is a JSON formatted data.
        /// </summary>
        [ProtoEnum]
        Json,

        /// <summary>
        /// Indicates the post is an XML formatted data.
        /// </summary>
        [ProtoEnum]
        Xml,

        /// <summary>
        /// Indicates the post is a custom format.
        /// </summary>
        [ProtoEnum]
        Custom,

        /// <summary>
        /// Indicates the post is an CSV formatted data.
        /// </summary>
        [ProtoEnum]
        Csv,
        // members the BackEndDataObjects code (022/084) uses
        Customized = 5,
        CustomizedData = 6,
        Disabled = 7,
        FormatNotAvailable = 8,
        HarAgent = 9,
        HawkApertureRealTimeAlerts = 10,
        Manual = 11,
        Message = 12,
        OneAlertPerPostJson = 13,
        TEXT = 14,
        Template = 15,
        Undefined = 16,
        Unknown = 17,
        // names used by the Hawk synthetic library (009)
        none = None
    }
}
