using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Associated Advanced Settings.
    /// </summary>
    [Table(Name = "associated_advanced_settings")]
    public class AssociatedAdvancedSettings : IDataObject
    {
        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Id.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// The change log id is the row id widened to long.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Regex Association.
        /// </summary>
        [Association(Storage = "_regexAssociationRef")]
        public RegexAssociation RegexAssociation
        {
            // Reads and writes go through the EntityRef, which loads the related RegexAssociation
            // on first access.
            get => _regexAssociationRef.Entity;
            // Assigning the entity replaces the reference held in the EntityRef.
            set => _regexAssociationRef.Entity = value;
        }

        /// <summary>
        /// Named by the Storage value of the Association attribute above; renaming one without the
        /// other breaks the mapping.
        /// </summary>
        private EntityRef<RegexAssociation> _regexAssociationRef;

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Object Type Id.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Object Id.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Height.
        /// </summary>
        [Column(Name = "height", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Height { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Http Settings Id.
        /// </summary>
        [Column(Name = "http_settings_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte HttpSettingsId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Width.
        /// </summary>
        [Column(Name = "width", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Width { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Additional Configuration Data.
        /// </summary>
        [Column(Name = "additional_configuration_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String AdditionalConfigurationData { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Additional Monitor Type Bit Flags.
        /// </summary>
        [Column(Name = "additional_monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? AdditionalMonitorTypeBitFlags { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Bandwidth Throttle Settings Id.
        /// </summary>
        [Column(Name = "bandwidth_throttle_settings_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? BandwidthThrottleSettingsId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Capture Snapshot Film Strip Freq.
        /// </summary>
        [Column(Name = "capture_snapshot_film_strip_freq", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? CaptureSnapshotFilmStripFreq { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Dscp Value.
        /// </summary>
        [Column(Name = "dscp_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? DscpValue { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Ecn Value.
        /// </summary>
        [Column(Name = "ecn_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? EcnValue { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Last Hop Probe Count.
        /// </summary>
        [Column(Name = "last_hop_probe_count", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? LastHopProbeCount { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Max Step Runtime Sec Override.
        /// </summary>
        [Column(Name = "max_step_runtime_sec_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? MaxStepRuntimeSecOverride { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Pings Per Hop.
        /// </summary>
        [Column(Name = "pings_per_hop", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? PingsPerHop { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Test Bit Flags.
        /// </summary>
        [Column(Name = "test_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? TestBitFlags { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Threshold For Continuous Failing Hops.
        /// </summary>
        [Column(Name = "threshold_for_continuous_failing_hops", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte? ThresholdForContinuousFailingHops { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Wait For No Request Override.
        /// </summary>
        [Column(Name = "wait_for_no_request_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? WaitForNoRequestOverride { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Change Contact Id.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Change Date.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Create Contact Id.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Advanced Settings Create Date.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
