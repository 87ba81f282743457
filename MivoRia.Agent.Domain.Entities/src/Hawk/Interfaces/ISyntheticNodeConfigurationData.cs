/*
 * Declares the read-only and mutable views of a synthetic node's configuration, matching property
 * for property on the same short keys so either side maps to the same serialized form. The
 * read-only interface extends ISerializable and carries only keys, omit flags and group names. The
 * mutable one adds defaults, add-method markers for the list and dictionary properties, and
 * minimum versions on eight keys. Version therefore decides which of those keys the mutable view
 * writes, and the two grouped lists "la2" and "lss2" carry a group attribute on both sides.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System;
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Container.Attributes;
    using MivoRia.Agent.Foundation.Object.Interfaces;

    /// <summary>
    /// Node settings sent from the server; most fields may be left out of the string form.
    /// </summary>
    public interface ISyntheticNodeConfigurationData : ISerializable
    {
        /// <summary>
        /// Nullable, so an unknown value stays distinct from any real number, including 0.
        /// </summary>
        [FromSerialization(Name = "an", CanOmitInIString = true)]
        int? AsnValue { get; }

        [FromSerialization(Name = "bu", CanOmitInIString = true)]
        string BgpServerUrl { get; }

        [FromSerialization(Name = "cz", CanOmitInIString = true)]
        string CaptureServerUrl { get; }

        [FromSerialization(Name = "kn", CanOmitInIString = true)]
        string CityName { get; }

        /// <summary>
        /// Together with "mv", "tv", "nt" and "v", this is one of five keys never marked omittable
        /// on either side.
        /// </summary>
        [FromSerialization(Name = "c")]
        byte ContinentId { get; }

        [FromSerialization(Name = "pm", CanOmitInIString = true)]
        byte CoresPerMachine { get; }

        [FromSerialization(Name = "rn", CanOmitInIString = true)]
        string CountryName { get; }

        /// <summary>
        /// "c2" and "c3" are separate non-nullable DateTime values, and neither view declares a
        /// default for them.
        /// </summary>
        [FromSerialization(Name = "c2", CanOmitInIString = true)]
        DateTime CreateDateUtc { get; }

        [FromSerialization(Name = "Iu", CanOmitInIString = true)]
        string DataCenterCaptureServerUrl { get; }

        /// <summary>
        /// Has no key in either view, only an add method for dictionaries on the mutable side.
        /// </summary>
        IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>? DictionaryApplicationTypeVersionsConfig
        {
            get;
        }

        /// <summary>
        /// The read-only side only shows a byte; the mutable side adds default 0 and the version-6
        /// floor, so at version 5 neither this key nor "ks" is written.
        /// </summary>
        [FromSerialization(Name = "is", CanOmitInIString = true)]
        byte IndexLogServerUrlOverride { get; }

        [FromSerialization(Name = "ks", CanOmitInIString = true)]
        byte IndexScheduleServerUrlOverride { get; }

        [FromSerialization(Name = "IN", CanOmitInIString = true)]
        string? IspName { get; }

        [FromSerialization(Name = "la", CanOmitInIString = true)]
        float? Latitude { get; }

        /// <summary>
        /// The group attribute takes the property's own name, and the mutable side repeats that
        /// same group name; "lss2" follows the same pattern.
        /// </summary>
        [FromSerialization(Name = "la2", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(ListApplicationVersions))]
        IReadOnlyList<IFeederAssociatedApplicationVersion>? ListApplicationVersions { get; }

        [FromSerialization(Name = "Il", CanOmitInIString = true)]
        string LogServerUrl { get; }

        [FromSerialization(Name = "lo", CanOmitInIString = true)]
        float? Longitude { get; }

        [FromSerialization(Name = "mn", CanOmitInIString = true)]
        string MachineName { get; }

        [FromSerialization(Name = "lss2", CanOmitInIString = true)]
        [FromSerializationGroup(Name = nameof(MonitorSets))]
        IReadOnlyList<IFeederSyntheticMonitorSet>? MonitorSets { get; }

        /// <summary>
        /// Held as a plain long rather than a flags enum such as "tv", and the read-only side
        /// declares no default.
        /// </summary>
        [FromSerialization(Name = "mv")]
        long MonitorTypeBitFlags { get; }

        [FromSerialization(Name = "ds", CanOmitInIString = true)]
        string ScheduleServerUrl { get; }

        [FromSerialization(Name = "c3", CanOmitInIString = true)]
        DateTime ServerTimestampUtc { get; }

        [FromSerialization(Name = "uo", CanOmitInIString = true)]
        TimeSpan SpanNodeToServerOffset { get; }

        [FromSerialization(Name = "tv")]
        AvailableSyntheticLocationFlags SyntheticLocationBitFlags { get; }

        [FromSerialization(Name = "on", CanOmitInIString = true)]
        short SyntheticLocationId { get; }

        [FromSerialization(Name = "p2", CanOmitInIString = true)]
        string SyntheticLocationName { get; }

        [FromSerialization(Name = "nt")]
        AvailableSyntheticNetworkType SyntheticNetworkType { get; }

        /// <summary>
        /// Never marked omittable, unlike most keys in this interface.
        /// </summary>
        [FromSerialization(Name = "v")]
        byte Version { get; }
    }

    /// <summary>
    /// Worked example of the version floors: with Version 5, "cz", "Il", "ds" and "on" (floor 3)
    /// are written, while "Iu", "is", "ks" (floor 6) and "bu" (floor 9) are not; at the default 11
    /// all eight are written.
    /// </summary>
    public interface ISyntheticNodeConfigurationDataMutable
    {
        [FromMutableSerialization(Name = "an", CanOmitInIString = true)]
        int? AsnValue { get; set; }

        /// <summary>
        /// Written only for version 9 and above; older payloads lack "bu".
        /// </summary>
        [FromMutableSerializationWithVersion(Name = "bu", CanOmitInIString = true, MinVersionInclusive = 9)]
        string BgpServerUrl { get; set; }

        /// <summary>
        /// "cz", "Il", "ds" and "on" appear only from version 3 on.
        /// </summary>
        [FromMutableSerializationWithVersion(Name = "cz", CanOmitInIString = true, MinVersionInclusive = 3)]
        string CaptureServerUrl { get; set; }

        /// <summary>
        /// Unversioned, like "kn", "rn", "mn" and "p2", so these names are written at any version.
        /// </summary>
        [FromMutableSerialization(Name = "kn", CanOmitInIString = true)]
        string CityName { get; set; }

        /// <summary>
        /// Continent defaults to 255 when not sent, rather than 0.
        /// </summary>
        [FromMutableSerialization(Name = "c", Default = (byte)255)]
        byte ContinentId { get; set; }

        [FromMutableSerialization(Name = "pm", CanOmitInIString = true)]
        byte CoresPerMachine { get; set; }

        [FromMutableSerialization(Name = "rn", CanOmitInIString = true)]
        string CountryName { get; set; }

        [FromMutableSerialization(Name = "c2", CanOmitInIString = true)]
        DateTime CreateDateUtc { get; set; }

        /// <summary>
        /// "Iu", "is" and "ks" appear only from version 6 on.
        /// </summary>
        [FromMutableSerializationWithVersion(Name = "Iu", CanOmitInIString = true, MinVersionInclusive = 6)]
        string DataCenterCaptureServerUrl { get; set; }

        /// <summary>
        /// This is the only mutable property without a serialization key; it uses the dictionary
        /// add-method attribute, where the lists use the collection one.
        /// </summary>
        [FromMutableSerializationAddMethodWithDictionary]
        IDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>? DictionaryApplicationTypeVersionsConfig { get; set; }

        [FromMutableSerializationWithVersion(Name = "is", Default = (byte)0, CanOmitInIString = true, MinVersionInclusive = 6)]
        byte IndexLogServerUrlOverride { get; set; }

        [FromMutableSerializationWithVersion(Name = "ks", Default = (byte)0, CanOmitInIString = true, MinVersionInclusive = 6)]
        byte IndexScheduleServerUrlOverride { get; set; }

        [FromMutableSerialization(Name = "IN", CanOmitInIString = true)]
        string? IspName { get; set; }

        [FromMutableSerialization(Name = "la", CanOmitInIString = true)]
        float? Latitude { get; set; }

        /// <summary>
        /// Three attributes stack here: key "la2", the group name shared with the read-only side,
        /// and the collection add-method marker; "lss2" carries the same set.
        /// </summary>
        [FromMutableSerialization(Name = "la2", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(ListApplicationVersions))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IFeederAssociatedApplicationVersion>? ListApplicationVersions { get; set; }

        /// <summary>
        /// "Il" shares floor 3 with "cz", while the related index "is" waits until version 6.
        /// </summary>
        [FromMutableSerializationWithVersion(Name = "Il", CanOmitInIString = true, MinVersionInclusive = 3)]
        string LogServerUrl { get; set; }

        [FromMutableSerialization(Name = "lo", CanOmitInIString = true)]
        float? Longitude { get; set; }

        [FromMutableSerialization(Name = "mn", CanOmitInIString = true)]
        string MachineName { get; set; }

        [FromMutableSerialization(Name = "lss2", CanOmitInIString = true)]
        [FromMutableSerializationGroup(Name = nameof(MonitorSets))]
        [FromMutableSerializationAddMethodWithCollection]
        IList<IFeederSyntheticMonitorSet>? MonitorSets { get; set; }

        /// <summary>
        /// Default -1 sets every bit, so an absent value enables all monitor types.
        /// </summary>
        [FromMutableSerialization(Name = "mv", Default = (long) -1)]
        long MonitorTypeBitFlags { get; set; }

        [FromMutableSerializationWithVersion(Name = "ds", CanOmitInIString = true, MinVersionInclusive = 3)]
        string ScheduleServerUrl { get; set; }

        [FromMutableSerialization(Name = "c3", CanOmitInIString = true)]
        DateTime ServerTimestampUtc { get; set; }

        [FromMutableSerialization(Name = "uo", CanOmitInIString = true)]
        TimeSpan SpanNodeToServerOffset { get; set; }

        /// <summary>
        /// default(AvailableSyntheticLocationFlags) is the enum's zero value, so an absent "tv"
        /// means no location flags, the opposite of "mv", whose default sets every bit.
        /// </summary>
        [FromMutableSerialization(Name = "tv", Default = default(AvailableSyntheticLocationFlags))]
        AvailableSyntheticLocationFlags SyntheticLocationBitFlags { get; set; }

        /// <summary>
        /// A short, so the id ranges from -32768 to 32767; it is written only from version 3 on.
        /// </summary>
        [FromMutableSerializationWithVersion(Name = "on", CanOmitInIString = true, MinVersionInclusive = 3)]
        short SyntheticLocationId { get; set; }

        [FromMutableSerialization(Name = "p2", CanOmitInIString = true)]
        string SyntheticLocationName { get; set; }

        /// <summary>
        /// default(AvailableSyntheticNetworkType) gives the enum's zero value, whichever member
        /// holds it.
        /// </summary>
        [FromMutableSerialization(Name = "nt", Default = default(AvailableSyntheticNetworkType))]
        AvailableSyntheticNetworkType SyntheticNetworkType { get; set; }

        /// <summary>
        /// Default version 11; it must be at least 9 for every versioned field to be written.
        /// </summary>
        [FromMutableSerialization(Name = "v", Default = (byte) 11)]
        byte Version { get; set; }
    }
}
