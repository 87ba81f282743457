/*
 * Maps a synthetic_location row to a LINQ to SQL entity that combines plain columns with
 * associations the data context resolves from key columns. Single related rows sit behind
 * EntityRef fields whose properties only read or write Entity, and collections sit behind
 * EntitySet fields whose setters call Assign. Most references match a key column here against the
 * other table's primary key. NodeRunRate and the two collections instead match a column of the
 * other table against this row's Id or NameStringKeyId. The constructor creates the collections so
 * their setters work.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_location")]
	public class SyntheticLocation : IDataObject, IChangeAndCreateDate, ICreateDate
	{
        /// <summary>
        /// Each EntityRef field holds at most one related row; as a struct its default holds no
        /// entity, and the data context fills the field when it loads the row.
        /// </summary>
        private EntityRef<StringKey> _nameStringKeyRef;
        /// <summary>
        /// EntitySet fields hold collections of related rows and are created in the constructor, so
        /// their setters, which call Assign, always find an instance.
        /// </summary>
        private EntitySet<AssociatedSyntheticLocation> _associatedSyntheticLocationItems;
        private EntityRef<GeographyCity> _geographyCityRef;
        private EntityRef<InternetServiceProvider> _internetServiceProviderRef;
        private EntityRef<AsnGlobal> _asnGlobalRef;
        private EntitySet<LanguageString> _nameLanguageStrings;
        private EntityRef<LocationFacility> _locationFacilityRef;
        private EntityRef<NodeRunRate> _nodeRunRateRef;
        private EntityRef<SyntheticMonitorPackage> _syntheticMonitorPackageRef;

        public long ChangeLogId
		{
			// Widens the short Id to long, so Id 120 gives ChangeLogId 120.
			get { return Id; }
		}

        /// <summary>
        /// A SMALLINT generated by the database on insert and read back, so it stays 0 on a new
        /// object until SubmitChanges inserts it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="SMALLINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public short Id { get; set; }

        /// <summary>
        /// Loads the AssociatedSyntheticLocation rows whose SyntheticLocationId equals this Id,
        /// because ThisKey defaults to the primary key.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_associatedSyntheticLocationItems", OtherKey="SyntheticLocationId")]
        public EntitySet<AssociatedSyntheticLocation> AssociatedSyntheticLocation
        {
            get { return _associatedSyntheticLocationItems; }
            set { this._associatedSyntheticLocationItems.Assign(value); }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// The string_key_id column is exposed as NameStringKeyId, and both NameLanguageString and
        /// NameStringKey are keyed on it, so while it is null neither has a row to load.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> NameStringKeyId { get; set; }

        /// <summary>
        /// Collects every LanguageString whose StringKeyId equals NameStringKeyId, which are the
        /// same rows the StringKey behind NameStringKey lists in its own LanguageString set.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nameLanguageStrings", ThisKey="NameStringKeyId", OtherKey="StringKeyId")]
        public EntitySet<LanguageString> NameLanguageString
        {
            get { return _nameLanguageStrings; }
            set { this._nameLanguageStrings.Assign(value); }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_population_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<short> SyntheticPopulationId { get; set; }

        /// <summary>
        /// With only ThisKey given, the other side is InternetServiceProvider's primary key, so
        /// InternetServiceProviderId must hold that key. The setter replaces the referenced entity
        /// but does not itself write InternetServiceProviderId.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_internetServiceProviderRef", ThisKey="InternetServiceProviderId")]
        public InternetServiceProvider InternetServiceProvider
        {
            get { return this._internetServiceProviderRef.Entity; }
            set { this._internetServiceProviderRef.Entity = value; }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="internet_service_provider_id", CanBeNull=false, DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int InternetServiceProviderId { get; set; }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_geographyCityRef", ThisKey="GeographyCityId")]
        public GeographyCity GeographyCity
        {
            get { return this._geographyCityRef.Entity; }
            set { this._geographyCityRef.Entity = value; }
        }

        /// <summary>
        /// Key for GeographyCity; as a non-nullable int it cannot express a missing city, so 0 is
        /// written when it is left unset.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="geography_city_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int GeographyCityId { get; set; }

        /// <summary>
        /// A nullable key: when it is null, LocationFacility has no row to load and stays null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="location_facility_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> LocationFacilityId { get; set; }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_locationFacilityRef", ThisKey="LocationFacilityId")]
        public LocationFacility LocationFacility
        {
            get { return this._locationFacilityRef.Entity; }
            set { this._locationFacilityRef.Entity = value; }
        }

        /// <summary>
        /// The direction is reversed here: the related NodeRunRate is the row whose
        /// SyntheticLocationId equals this Id, so this table holds no column for it.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nodeRunRateRef", ThisKey="Id", OtherKey="SyntheticLocationId")]
        public NodeRunRate NodeRunRate
        {
            get { return this._nodeRunRateRef.Entity; }
            set { this._nodeRunRateRef.Entity = value; }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
        public StringKey NameStringKey
        {
            get { return this._nameStringKeyRef.Entity; }
            set { this._nameStringKeyRef.Entity = value; }
        }

        /// <summary>
        /// DefaultValue is only metadata, so a new object's ObjectTypeId starts as null, not 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public System.Nullable<byte> ObjectTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> ObjectId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="external_ip_cidrs", DbType="VARCHAR(128)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string ExternalIpCidrs { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="perring", DbType="VARCHAR(128)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Perring { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="log_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string LogServerUrl { get; set; }

        /// <summary>
        /// Both bit-flag columns are nullable, so a null has to be told apart from 0 before testing
        /// bits; this one is 64 bits wide and SyntheticLocationBitFlags is 32.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_bit_flags", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<long> MonitorTypeBitFlags { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_bit_flags", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> SyntheticLocationBitFlags { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_network_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
        public byte SyntheticNetworkTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="wireless_network_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> WirelessNetworkTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_operating_system_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
        public byte SyntheticOperatingSystemTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="cores_per_machine", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> CoresPerMachine { get; set; }

        /// <summary>
        /// A nullable key for SyntheticMonitorPackage; null leaves that association empty.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_monitor_package_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> SyntheticMonitorPackageId { get; set; }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_syntheticMonitorPackageRef", ThisKey="SyntheticMonitorPackageId")]
        public SyntheticMonitorPackage SyntheticMonitorPackage
        {
            get { return this._syntheticMonitorPackageRef.Entity; }
            set { this._syntheticMonitorPackageRef.Entity = value; }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="asn_value", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> AsnValue { get; set; }

        /// <summary>
        /// With no OtherKey, AsnValue is matched against AsnGlobal's primary key, and a null
        /// AsnValue leaves AsnGlobal null.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_asnGlobalRef", ThisKey="AsnValue")]
        public AsnGlobal AsnGlobal
        {
            get { return this._asnGlobalRef.Entity; }
            set { this._asnGlobalRef.Entity = value; }
        }

        /// <summary>
        /// Not generated by the database, unlike CreateDate, and the column cannot be null, so the
        /// caller must set ChangeDate before insert; UpdateCheck.Never keeps it out of conflict
        /// detection.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public Nullable<int> ChangeContactId { get; set; }

        /// <summary>
        /// The database sets CreateDate on insert and AutoSync.OnInsert copies it back, so values
        /// set beforehand are not sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public Nullable<int> CreateContactId { get; set; }

        /// <summary>
        /// The provider and support text columns are NVARCHAR and hold Unicode, while LogServerUrl,
        /// BgpServerUrl and NodeToNodeAddress use VARCHAR; lengths run from 32 to 2048 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="provider_name", DbType="NVARCHAR(128)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String ProviderName { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="provider_email", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String ProviderEmail { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="provider_phone", DbType="NVARCHAR(32)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String ProviderPhone { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="ticket_portal_url", DbType="NVARCHAR(2048)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String TicketPortalUrl { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="support_information", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String SupportInformation { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="notes", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String Notes { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="bgp_server_url", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.String BgpServerUrl { get; set; }

        /// <summary>
        /// A non-null SMALLINT, so it holds −32768 to 32767, and a new object sends 0 until it is
        /// set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_executing_agents", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short MaxExecutingAgents { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="node_to_node_address", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string NodeToNodeAddress { get; set; }

        /// <summary>
        /// The default assignments leave each EntityRef empty, which is the same state a struct
        /// field has without any assignment, as _asnGlobalRef and _syntheticMonitorPackageRef do.
        /// </summary>
        public SyntheticLocation()
        {
            this._nameStringKeyRef = default(EntityRef<StringKey>);
            // The sets must be created here because their setters call Assign, which would throw
            // on a null field.
            this._nameLanguageStrings = new EntitySet<LanguageString>();
            this._geographyCityRef = default(EntityRef<GeographyCity>);
            this._internetServiceProviderRef = default(EntityRef<InternetServiceProvider>);
            this._associatedSyntheticLocationItems = new EntitySet<AssociatedSyntheticLocation>();
            this._locationFacilityRef = default(EntityRef<LocationFacility>);
            this._nodeRunRateRef = default(EntityRef<NodeRunRate>);
        }
    }
}
