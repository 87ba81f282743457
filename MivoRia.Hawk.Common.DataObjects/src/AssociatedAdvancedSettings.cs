/*
 * LINQ to SQL entity for associated_advanced_settings, holding optional per-object overrides such
 * as sizes, network marking values, hop probing counts and flag sets. The database generates Id
 * and AutoSync writes it back after insert. ObjectTypeId and ObjectId are the only non-nullable
 * plain values besides HttpSettingsId and the dates. Most other settings are nullable, so null
 * stays distinct from an explicit 0. A RegexAssociation is reached through a lazily held
 * EntityRef.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_advanced_settings")]
	public class AssociatedAdvancedSettings : IDataObject
	{
		public AssociatedAdvancedSettings(){ 
			// Sets the struct to its empty default, so RegexAssociation reads null until LINQ to
			// SQL loads one or a caller assigns one.
			_regexAssociationRef = default(EntityRef<RegexAssociation>); 
		}
		
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }
		/// <summary>
		/// Reads 0 on a new object until insert, because Id only gets its value from the database.
		/// </summary>
		public long ChangeLogId { get { return Id; } }
		
		
		EntityRef<RegexAssociation> _regexAssociationRef;
		/// <summary>
		/// No ThisKey or OtherKey is named, so which columns join the two tables comes from LINQ to
		/// SQL's defaults rather than from this class.
		/// </summary>
		[Association(Storage = "_regexAssociationRef")]
		public RegexAssociation RegexAssociation {
		  get { return _regexAssociationRef.Entity; }
		  set { _regexAssociationRef.Entity = value; }
		}
		
		
		
		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }
		
		/// <summary>
		/// BIGINT here, so values beyond the int range are accepted; a new object stores 0 unless
		/// set.
		/// </summary>
		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false,UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId { get; set; }
		
		/// <summary>
		/// No CanBeNull is given, so nullability comes from the Nullable&lt;short&gt; type, and
		/// null writes a database null.
		/// </summary>
		[Column(Name = "height", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<short> Height { get; set; }
		
		/// <summary>
		/// Non-nullable byte, so a new object stores 0 unless set.
		/// </summary>
		[Column(Name = "http_settings_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte HttpSettingsId { get; set; }
		
		[Column(Name = "width", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<short> Width { get; set; }
		
		[Column(Name = "additional_configuration_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string AdditionalConfigurationData { get; set; }
		
		/// <summary>
		/// Each bit of the long is a separate flag; null means no flags were stored, which differs
		/// from 0.
		/// </summary>
		[Column(Name = "additional_monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<long> AdditionalMonitorTypeBitFlags { get; set; }

		[Column(Name = "bandwidth_throttle_settings_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<int> BandwidthThrottleSettingsId { get; set; }
		
		[Column(Name = "capture_snapshot_film_strip_freq", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<short> CaptureSnapshotFilmStripFreq { get; set; }
		
		[Column(Name = "dscp_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<byte> DscpValue { get; set; }
		
		[Column(Name = "ecn_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<byte> EcnValue { get; set; }
		
		[Column(Name = "last_hop_probe_count", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<byte> LastHopProbeCount { get; set; }
		
		[Column(Name = "max_step_runtime_sec_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<short> MaxStepRuntimeSecOverride { get; set; }

		[Column(Name = "pings_per_hop", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<byte> PingsPerHop { get; set; }
		
		[Column(Name = "test_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<long> TestBitFlags { get; set; }
		
		[Column(Name = "threshold_for_continuous_failing_hops", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<byte> ThresholdForContinuousFailingHops { get; set; }
		
		[Column(Name = "wait_for_no_request_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Nullable<short> WaitForNoRequestOverride { get; set; }
		
		/// <summary>
		/// Excluded from the optimistic concurrency check, so a changed value never causes an
		/// update conflict.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Nullable<int> ChangeContactId { get; set; }
		
		/// <summary>
		/// Not generated by the database, so it must be set before submit; the default DateTime
		/// value lies below the DATETIME range.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }
		
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }
		
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
