/*
 * Maps a synthetic_location row for LINQ to SQL together with the rows it points to. The key
 * columns InternetServiceProviderId, GeographyCityId, LocationFacilityId,
 * SyntheticMonitorPackageId, AsnValue and NameStringKeyId each drive an EntityRef property.
 * NodeRunRate and AssociatedSyntheticLocation are found through a SyntheticLocationId on the other
 * table, while NameLanguageString collects the rows that share this NameStringKeyId. The reference
 * setters only swap the object held and do not touch the matching key property. Id and CreateDate
 * come from the database on insert; change dates and contact ids are supplied by the caller.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	//Table: synthetic_location
	[global::System.Data.Linq.Mapping.Table(Name="synthetic_location")]
	public class SyntheticLocation : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Creates the two collection instances that the getters return and the setters refill; the
		/// EntityRef resets only restate a struct field's default.
		/// </summary>
		public SyntheticLocation()
		{
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			this._nameLanguageStrings = new EntitySet<LanguageString>();
			this._geographyCityRef = default(EntityRef<GeographyCity>);
			this._internetServiceProviderRef = default(EntityRef<InternetServiceProvider>);
			this._associatedSyntheticLocationItems = new EntitySet<AssociatedSyntheticLocation>();
			this._locationFacilityRef = default(EntityRef<LocationFacility>);
			this._nodeRunRateRef = default(EntityRef<NodeRunRate>);
		}
		/// <summary>
		/// Widens the SMALLINT key to long; it reads 0 until the database assigns Id on insert.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
 		/// <summary>
 		/// The database generates this key and it is synced back on insert, so any value set before
 		/// inserting is not what gets stored.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="id", AutoSync=AutoSync.OnInsert, IsPrimaryKey=true, IsDbGenerated=true, DbType="SMALLINT")]
		public short Id { get; set; }

		private EntitySet<AssociatedSyntheticLocation> _associatedSyntheticLocationItems;
 		/// <summary>
 		/// ThisKey is omitted, so LINQ to SQL joins on the primary key: these are the rows whose
 		/// SyntheticLocationId equals this Id.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Association(OtherKey="SyntheticLocationId", Storage="_associatedSyntheticLocationItems")]
		public EntitySet<AssociatedSyntheticLocation> AssociatedSyntheticLocation
		{
			get
			{
				return this._associatedSyntheticLocationItems;
			}
			set
			{
				// Assign refills the set made in the constructor rather than replacing it.
				this._associatedSyntheticLocationItems.Assign(value);
			}
		}
 		[global::System.Data.Linq.Mapping.Column(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public string Name { get; set; }
 		/// <summary>
 		/// The name's string key lives in a column named string_key_id, not name_string_key_id as
 		/// in the lookup tables; NameStringKey and NameLanguageString both join on this value.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="string_key_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public global::System.Nullable<int> NameStringKeyId { get; set; }
 		/// <summary>
 		/// DefaultValue is component-model metadata; a new instance reads 0 simply because that is
 		/// a byte's default, and the column cannot take null.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		[DefaultValue((byte)0)]
		public byte StatusTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="synthetic_population_id", DbType="SMALLINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<short> SyntheticPopulationId { get; set; }
 		/// <summary>
 		/// Required int, so a new instance inserts 0 unless the caller sets it.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="internet_service_provider_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=false, IsDbGenerated=false)]
		public int InternetServiceProviderId { get; set; }

		private EntityRef<InternetServiceProvider> _internetServiceProviderRef;
 		[global::System.Data.Linq.Mapping.Association(Storage="_internetServiceProviderRef", ThisKey="InternetServiceProviderId")]
		public InternetServiceProvider InternetServiceProvider
		{
			get
			{
				return this._internetServiceProviderRef.Entity;
			}
			// Only replaces the object held by the reference; nothing here changes
			// InternetServiceProviderId at that moment.
			set
			{
				this._internetServiceProviderRef.Entity = value;
			}
		}
 		/// <summary>
 		/// Non-nullable property; the GeographyCity reference resolves the city whose key equals
 		/// this value.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="geography_city_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public int GeographyCityId { get; set; }

		private EntityRef<GeographyCity> _geographyCityRef;
 		[global::System.Data.Linq.Mapping.Association(Storage="_geographyCityRef", ThisKey="GeographyCityId")]
		public GeographyCity GeographyCity
		{
			get
			{
				return this._geographyCityRef.Entity;
			}
			set
			{
				this._geographyCityRef.Entity = value;
			}
		}
 		/// <summary>
 		/// Nullable key; when it is null, LocationFacility holds nothing.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="location_facility_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> LocationFacilityId { get; set; }

		private EntityRef<LocationFacility> _locationFacilityRef;
 		[global::System.Data.Linq.Mapping.Association(Storage="_locationFacilityRef", ThisKey="LocationFacilityId")]
		public LocationFacility LocationFacility
		{
			get
			{
				return this._locationFacilityRef.Entity;
			}
			set
			{
				this._locationFacilityRef.Entity = value;
			}
		}

		/// <summary>
		/// Unlike the other references, this one is keyed from the far side: it resolves the
		/// NodeRunRate whose SyntheticLocationId equals this Id, as a single object.
		/// </summary>
		private EntityRef<NodeRunRate> _nodeRunRateRef;
 		[global::System.Data.Linq.Mapping.Association(OtherKey="SyntheticLocationId", Storage="_nodeRunRateRef", ThisKey="Id")]
		public NodeRunRate NodeRunRate
		{
			get
			{
				return this._nodeRunRateRef.Entity;
			}
			set
			{
				this._nodeRunRateRef.Entity = value;
			}
		}

		/// <summary>
		/// Resolves the StringKey row named by NameStringKeyId; with a null key, the reference
		/// holds nothing.
		/// </summary>
		private EntityRef<StringKey> _nameStringKeyRef;
 		[global::System.Data.Linq.Mapping.Association(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
		public StringKey NameStringKey
		{
			get
			{
				return this._nameStringKeyRef.Entity;
			}
			set
			{
				this._nameStringKeyRef.Entity = value;
			}
		}
		/// <summary>
		/// On this nullable column, the DefaultValue of 0 does not reach a new instance, which
		/// starts as null.
		/// </summary>
		[DefaultValue((byte)0)]
 		[global::System.Data.Linq.Mapping.Column(Name="object_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<byte> ObjectTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="object_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> ObjectId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="external_ip_cidrs", DbType="VARCHAR(128)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string ExternalIpCidrs { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="perring", DbType="VARCHAR(128)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string Perring { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="log_server_url", DbType="VARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string LogServerUrl { get; set; }
 		/// <summary>
 		/// These bit flags are kept as a 64-bit BIGINT, while SyntheticLocationBitFlags below is a
 		/// 32-bit INT; each holds null when unset.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="monitor_type_bit_flags", DbType="BIGINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<long> MonitorTypeBitFlags { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="synthetic_location_bit_flags", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public global::System.Nullable<int> SyntheticLocationBitFlags { get; set; }
 		/// <summary>
 		/// Required byte, while the wireless network type below is optional.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="synthetic_network_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public byte SyntheticNetworkTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="wireless_network_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public global::System.Nullable<byte> WirelessNetworkTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="synthetic_operating_system_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public byte SyntheticOperatingSystemTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="cores_per_machine", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<byte> CoresPerMachine { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="synthetic_monitor_package_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> SyntheticMonitorPackageId { get; set; }

		/// <summary>
		/// The constructor does not touch this field; as a struct field it starts empty, the same
		/// as the references reset there.
		/// </summary>
		private EntityRef<SyntheticMonitorPackage> _syntheticMonitorPackageRef;
 		[global::System.Data.Linq.Mapping.Association(Storage="_syntheticMonitorPackageRef", ThisKey="SyntheticMonitorPackageId")]
		public SyntheticMonitorPackage SyntheticMonitorPackage
		{
			get
			{
				return this._syntheticMonitorPackageRef.Entity;
			}
			set
			{
				this._syntheticMonitorPackageRef.Entity = value;
			}
		}
 		[global::System.Data.Linq.Mapping.Column(Name="asn_value", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> AsnValue { get; set; }

		private EntityRef<AsnGlobal> _asnGlobalRef;
 		/// <summary>
 		/// OtherKey is omitted, so the AsnGlobal row is matched on its primary key against
 		/// AsnValue; a null AsnValue leaves the reference empty.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Association(Storage="_asnGlobalRef", ThisKey="AsnValue")]
		public AsnGlobal AsnGlobal
		{
			get
			{
				return this._asnGlobalRef.Entity;
			}
			set
			{
				this._asnGlobalRef.Entity = value;
			}
		}
 		/// <summary>
 		/// This column is required and not generated, so the caller must set it before insert and
 		/// update; DateTime.MinValue would fall outside the SQL Server DATETIME range. Never
 		/// excludes it from concurrency checks.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull=false, IsDbGenerated=false)]
		public System.DateTime ChangeDate { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public global::System.Nullable<int> ChangeContactId { get; set; }
 		/// <summary>
 		/// The database fills this on insert, and AutoSync reads it back.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, IsDbGenerated=true, CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime CreateDate { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public global::System.Nullable<int> CreateContactId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="provider_name", DbType="NVARCHAR(128)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string ProviderName { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="provider_email", DbType="NVARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string ProviderEmail { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="provider_phone", DbType="NVARCHAR(32)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string ProviderPhone { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="ticket_portal_url", DbType="NVARCHAR(2048)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string TicketPortalUrl { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="support_information", DbType="NVARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string SupportInformation { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="notes", DbType="NVARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string Notes { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="bgp_server_url", DbType="VARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string BgpServerUrl { get; set; }
 		/// <summary>
 		/// Required SMALLINT, which inserts 0 when the caller leaves it unset.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="max_executing_agents", DbType="SMALLINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=false, IsDbGenerated=false)]
		public short MaxExecutingAgents { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="node_to_node_address", DbType="VARCHAR(255)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string NodeToNodeAddress { get; set; }

		private EntitySet<LanguageString> _nameLanguageStrings;
 		/// <summary>
 		/// Collects every LanguageString whose StringKeyId equals NameStringKeyId, the same key
 		/// behind NameStringKey; with a null key, the set has no rows to match.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Association(OtherKey="StringKeyId", ThisKey="NameStringKeyId", Storage="_nameLanguageStrings")]
		public EntitySet<LanguageString> NameLanguageString
		{
			get
			{
				return this._nameLanguageStrings;
			}
			set
			{
				// Assign keeps the set instance made in the constructor and replaces its contents.
				this._nameLanguageStrings.Assign(value);
			}
		}
	}
}
