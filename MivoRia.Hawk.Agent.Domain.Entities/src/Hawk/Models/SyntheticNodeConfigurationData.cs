/*
 * Holds a node's settings as public auto-properties. These cover server addresses and two
 * byte-sized override indexes, location details, timestamps and a clock offset, monitor flags and
 * sets, and per-application version maps. The read-only interface exposes getters and returns the
 * collections cast to their read-only interfaces, while the mutable interface gets and sets the
 * same properties. Both views share one set of backing fields and the casts return the same
 * instances, so a change made through either view is visible through the other. No value is
 * checked or converted on the way in or out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{



    /// <summary>
    /// A simple minimum-memory data structure to contain configuration information for a Synthetic node.
    /// </summary>
    internal class SyntheticNodeConfigurationData : ISyntheticNodeConfigurationData, ISyntheticNodeConfigurationDataMutable
    {

        #region State

        /// <summary>
        /// A signed int, so negative values can be stored; nothing here restricts the range.
        /// </summary>
        public int AsnValue {get; set;}
        public string CaptureServerUrl {get; set;}
        /// <summary>
        /// Stored as a byte, so values run from 0 to 255.
        /// </summary>
        public byte CoresPerMachine {get; set;}
        /// <summary>
        /// Unset DateTime properties read DateTime.MinValue. The Utc in the name is not enforced,
        /// since neither setter inspects or converts DateTime.Kind.
        /// </summary>
        public DateTime CreateDateUtc {get; set;}
        /// <summary>
        /// Values are typed as the read-only versions view, so code holding only this map can read
        /// the version lists but has no setter for the inner dictionary.
        /// </summary>
        public IDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig {get; set;}

        /// <summary>
        /// These byte indexes run from 0 to 255 and default to 0. Nothing here ties them to
        /// LogServerUrl or ScheduleServerUrl or checks them against any list.
        /// </summary>
        public byte IndexLogServerUrlOverride {get; set;}
        public byte IndexScheduleServerUrlOverride {get; set;}

        public string IspName {get; set;}

        /// <summary>
        /// Single-precision floats with no range check, so values outside ordinary latitude and
        /// longitude bounds, NaN included, are stored as given.
        /// </summary>
        public float Latitude {get; set;}
        public IList<IFeederAssociatedApplicationVersion> ListApplicationVersions {get; set;}

        public string LogServerUrl {get; set;}
        public float Longitude {get; set;}
        public IList<IFeederSyntheticMonitorSet> MonitorSets {get; set;}
        /// <summary>
        /// A 64-bit field, so up to 64 separate bits can be set. It is not typed as an enumeration,
        /// so any long is accepted.
        /// </summary>
        public long MonitorTypeBitFlags {get; set;}

        public string ScheduleServerUrl {get; set;}
        public DateTime ServerTimestampUtc {get; set;}
        /// <summary>
        /// Held as a TimeSpan that may be negative. Nothing here computes it from
        /// ServerTimestampUtc or applies it to any time.
        /// </summary>
        public TimeSpan SpanNodeToServerOffset {get; set;}
        /// <summary>
        /// The enumeration value is stored as is, so any combination of bits, named or not, is kept
        /// without validation.
        /// </summary>
        public AvailableSyntheticLocationFlags SyntheticLocationBitFlags {get; set;}
        /// <summary>
        /// A short id, so values run from -32768 to 32767.
        /// </summary>
        public short SyntheticLocationId {get; set;}
        public string SyntheticLocationName {get; set;}
        public AvailableSyntheticNetworkType SyntheticNetworkType {get; set;}  

        #endregion State


        #region StateChange

        #region InterfaceImplementation_ISyntheticNodeConfigurationData

        int ISyntheticNodeConfigurationData.AsnValue
        {
            get { return AsnValue; }
        }


        string ISyntheticNodeConfigurationData.CaptureServerUrl
        {
            get { return CaptureServerUrl; }
        }


        byte ISyntheticNodeConfigurationData.CoresPerMachine
        {
            get { return CoresPerMachine; }
        }


        DateTime ISyntheticNodeConfigurationData.CreateDateUtc
        {
            get { return CreateDateUtc; }
        }


        IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> ISyntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig
        {
            // A direct cast of the stored map: Dictionary and ConcurrentDictionary pass, and null
            // stays null. An IDictionary without IReadOnlyDictionary throws InvalidCastException
            // on read.
            get { return (IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>) DictionaryApplicationTypeVersionsConfig; }
        }


        byte ISyntheticNodeConfigurationData.IndexLogServerUrlOverride
        {
            get { return IndexLogServerUrlOverride; }
        }


        byte ISyntheticNodeConfigurationData.IndexScheduleServerUrlOverride
        {
            get { return IndexScheduleServerUrlOverride; }
        }


        string ISyntheticNodeConfigurationData.IspName
        {
            get { return IspName; }
        }


        float ISyntheticNodeConfigurationData.Latitude
        {
            get { return Latitude; }
        }


        IReadOnlyList<IFeederAssociatedApplicationVersion> ISyntheticNodeConfigurationData.ListApplicationVersions
        {
            // List<T> and arrays implement IReadOnlyList, so they pass this cast, and null is
            // returned unchanged. Another IList type would throw InvalidCastException.
            get { return (IReadOnlyList<IFeederAssociatedApplicationVersion>) ListApplicationVersions; }
        }


        string ISyntheticNodeConfigurationData.LogServerUrl
        {
            get { return LogServerUrl; }
        }


        float ISyntheticNodeConfigurationData.Longitude
        {
            get { return Longitude; }
        }


        IReadOnlyList<IFeederSyntheticMonitorSet> ISyntheticNodeConfigurationData.MonitorSets
        {
            // Follows the same cast rule as the application versions list. The monitor set objects
            // inside are the same references the mutable view holds.
            get { return (IReadOnlyList<IFeederSyntheticMonitorSet>) MonitorSets; }
        }


        long ISyntheticNodeConfigurationData.MonitorTypeBitFlags
        {
            get { return MonitorTypeBitFlags; }
        }


        string ISyntheticNodeConfigurationData.ScheduleServerUrl
        {
            get { return ScheduleServerUrl; }
        }


        DateTime ISyntheticNodeConfigurationData.ServerTimestampUtc
        {
            get { return ServerTimestampUtc; }
        }


        TimeSpan ISyntheticNodeConfigurationData.SpanNodeToServerOffset
        {
            get { return SpanNodeToServerOffset; }
        }


        AvailableSyntheticLocationFlags ISyntheticNodeConfigurationData.SyntheticLocationBitFlags
        {
            get { return SyntheticLocationBitFlags; }
        }


        short ISyntheticNodeConfigurationData.SyntheticLocationId
        {
            get { return SyntheticLocationId; }
        }


        string ISyntheticNodeConfigurationData.SyntheticLocationName
        {
            get { return SyntheticLocationName; }
        }


        AvailableSyntheticNetworkType ISyntheticNodeConfigurationData.SyntheticNetworkType
        {
            get { return SyntheticNetworkType; }
        }


        #endregion InterfaceImplementation_ISyntheticNodeConfigurationData


        #region InterfaceImplementation_ISyntheticNodeConfigurationDataMutable

        int ISyntheticNodeConfigurationDataMutable.AsnValue
        {
            get { return AsnValue; }
            set { AsnValue = value; }
        }


        string ISyntheticNodeConfigurationDataMutable.CaptureServerUrl
        {
            get { return CaptureServerUrl; }
            set { CaptureServerUrl = value; }
        }


        byte ISyntheticNodeConfigurationDataMutable.CoresPerMachine
        {
            get { return CoresPerMachine; }
            set { CoresPerMachine = value; }
        }


        DateTime ISyntheticNodeConfigurationDataMutable.CreateDateUtc
        {
            get { return CreateDateUtc; }
            set { CreateDateUtc = value; }
        }


        IDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> ISyntheticNodeConfigurationDataMutable.DictionaryApplicationTypeVersionsConfig
        {
            get { return DictionaryApplicationTypeVersionsConfig; }
            // Replacing the map swaps the instance that both views read, while callers holding the
            // earlier map keep seeing its old contents.
            set { DictionaryApplicationTypeVersionsConfig = value; }
        }


        byte ISyntheticNodeConfigurationDataMutable.IndexLogServerUrlOverride
        {
            get { return IndexLogServerUrlOverride; }
            set { IndexLogServerUrlOverride = value; }
        }


        byte ISyntheticNodeConfigurationDataMutable.IndexScheduleServerUrlOverride
        {
            get { return IndexScheduleServerUrlOverride; }
            set { IndexScheduleServerUrlOverride = value; }
        }


        string ISyntheticNodeConfigurationDataMutable.IspName
        {
            get { return IspName; }
            set { IspName = value; }
        }


        float ISyntheticNodeConfigurationDataMutable.Latitude
        {
            get { return Latitude; }
            set { Latitude = value; }
        }


        IList<IFeederAssociatedApplicationVersion> ISyntheticNodeConfigurationDataMutable.ListApplicationVersions
        {
            get { return ListApplicationVersions; }
            set { ListApplicationVersions = value; }
        }


        string ISyntheticNodeConfigurationDataMutable.LogServerUrl
        {
            get { return LogServerUrl; }
            set { LogServerUrl = value; }
        }


        float ISyntheticNodeConfigurationDataMutable.Longitude
        {
            get { return Longitude; }
            set { Longitude = value; }
        }


        IList<IFeederSyntheticMonitorSet> ISyntheticNodeConfigurationDataMutable.MonitorSets
        {
            get { return MonitorSets; }
            set { MonitorSets = value; }
        }


        long ISyntheticNodeConfigurationDataMutable.MonitorTypeBitFlags
        {
            get { return MonitorTypeBitFlags; }
            // Overwrites the whole mask, so setting or clearing single bits means reading the
            // value, changing it and writing it back.
            set { MonitorTypeBitFlags = value; }
        }


        string ISyntheticNodeConfigurationDataMutable.ScheduleServerUrl
        {
            get { return ScheduleServerUrl; }
            set { ScheduleServerUrl = value; }
        }


        DateTime ISyntheticNodeConfigurationDataMutable.ServerTimestampUtc
        {
            get { return ServerTimestampUtc; }
            set { ServerTimestampUtc = value; }
        }


        TimeSpan ISyntheticNodeConfigurationDataMutable.SpanNodeToServerOffset
        {
            get { return SpanNodeToServerOffset; }
            // Stored unchanged; the offset is not kept in step with ServerTimestampUtc when either
            // one is set.
            set { SpanNodeToServerOffset = value; }
        }


        AvailableSyntheticLocationFlags ISyntheticNodeConfigurationDataMutable.SyntheticLocationBitFlags
        {
            get { return SyntheticLocationBitFlags; }
            set { SyntheticLocationBitFlags = value; }
        }


        short ISyntheticNodeConfigurationDataMutable.SyntheticLocationId
        {
            get { return SyntheticLocationId; }
            set { SyntheticLocationId = value; }
        }


        string ISyntheticNodeConfigurationDataMutable.SyntheticLocationName
        {
            get { return SyntheticLocationName; }
            set { SyntheticLocationName = value; }
        }


        AvailableSyntheticNetworkType ISyntheticNodeConfigurationDataMutable.SyntheticNetworkType
        {
            get { return SyntheticNetworkType; }
            // Like every other mutable setter here, it writes straight to the public property with
            // no validation or change notification.
            set { SyntheticNetworkType = value; }
        }


        #endregion InterfaceImplementation_ISyntheticNodeConfigurationDataMutable

        #endregion StateChange


    }
    /* End Of Class SyntheticNodeConfigurationData */



}
/* End Of File */
