/*
 * Maps each row of the machine table to an object that LINQ to SQL can query, insert and update.
 * Each column property carries a Column attribute giving its name, database type, nullability and
 * conflict-check rule. Key properties such as SyntheticPopulationId and OSTypeId hold raw
 * foreign-key values, and the matching reference properties load the related objects through
 * private EntityRef holders. The ApplicationMachine set collects linking rows that point back at
 * this machine. The database supplies the id and creation date on insert and copies them back,
 * while the change and contact audit columns are never part of update conflict checks.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlTypes;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region Table Attribute

    // The DataContext uses this table name when it builds SQL for queries, inserts and updates of
    // Machine objects.
    [Table(Name = "machine")]

    #endregion

    public class Machine : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the int Id to long. For a new object this is 0 until an insert has filled in the
        /// database-generated Id.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }
        #region Generated Methods

        /// <summary>
        /// The EntityRef defaults are empty holders with nothing loaded yet. The EntitySet is
        /// created here so the ApplicationMachine getter is never null and its setter has an
        /// existing set to copy into.
        /// </summary>
        public Machine()
        {
            _machineHardwareTypeRef = default(EntityRef<MachineHardwareType>);
            _syntheticLocationRef = default(EntityRef<SyntheticLocation>);
            _syntheticPopulationRef = default(EntityRef<SyntheticPopulation>);
            _machineVirtualizationTypeRef = default(EntityRef<MachineVirtualizationType>);
            _machineOperatingSystemFlavorRef = default(EntityRef<MachineOperatingSystemFlavor>);
            _applicationMachineSet = new EntitySet<ApplicationMachine>();
        }
        #endregion


        /// <summary>
        /// The Storage names in the Association attributes point at these fields, and LINQ to SQL
        /// reads and writes them directly, so renaming a field means changing its Storage string as
        /// well.
        /// </summary>
        private EntityRef<MachineHardwareType> _machineHardwareTypeRef;
        private EntityRef<SyntheticLocation> _syntheticLocationRef;
        private EntityRef<SyntheticPopulation> _syntheticPopulationRef;
        private EntityRef<MachineVirtualizationType> _machineVirtualizationTypeRef;
        private EntityRef<MachineOperatingSystemFlavor> _machineOperatingSystemFlavorRef;
        private EntitySet<ApplicationMachine> _applicationMachineSet;

        #region Column Attributes

        /// <summary>
        /// Because the database generates this column, any value set before an insert is not sent.
        /// After SubmitChanges inserts the row, AutoSync.OnInsert copies the new identity back into
        /// the property.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]

        #endregion

        public int Id { get; set; }

        #region Column Attributes

        /// <summary>
        /// CanBeNull = false maps to a NOT NULL column of at most 64 characters. WhenChanged puts
        /// the column into the optimistic concurrency check only when its value was modified.
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string Name { get; set; }

        #region Column Attributes

        /// <summary>
        /// CanBeNull is left out here, which for a string property means null is allowed. Unlike
        /// Name, this column is NVARCHAR, so it keeps Unicode text.
        /// </summary>
        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string Description { get; set; }

        #region Column Attributes

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte StatusTypeId { get; set; }

        #region Column Attributes

        /// <summary>
        /// Null means the machine has no linked population row; otherwise the value must match a
        /// SyntheticPopulation key.
        /// </summary>
        [Column(Name = "synthetic_population_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public short? SyntheticPopulationId { get; set; }

        #region Associations

        /// <summary>
        /// Only ThisKey is given, so the other side of the join defaults to SyntheticPopulation's
        /// primary key.
        /// </summary>
        [Association(Storage = "_syntheticPopulationRef", ThisKey = "SyntheticPopulationId")]

        #endregion

        public SyntheticPopulation SyntheticPopulation
        {
            get
            {
                return this._syntheticPopulationRef.Entity;
            }
            set
            {
                // Writes only into the holder; SyntheticPopulationId is a separate property and
                // keeps its own value.
                this._syntheticPopulationRef.Entity = value;
            }
        }

        #region Column Attributes

        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public short? SyntheticLocationId { get; set; }

        #region Associations

        /// <summary>
        /// Joins SyntheticLocationId to SyntheticLocation's primary key, in the same way as the
        /// population association above.
        /// </summary>
        [Association(Storage = "_syntheticLocationRef", ThisKey = "SyntheticLocationId")]

        #endregion

        public SyntheticLocation SyntheticLocation
        {
            get
            {
                return this._syntheticLocationRef.Entity;
            }
            set
            {
                this._syntheticLocationRef.Entity = value;
            }
        }

        #region Column Attributes

        [Column(Name = "ip_address", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string IPAddress { get; set; }

        #region Column Attributes

        [Column(Name = "ip_address_external", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string IPAddressExternal { get; set; }

        #region Column Attributes

        /// <summary>
        /// Stored as SMALLINT, so the flags fit into 16 bits, the same width as the short property.
        /// </summary>
        [Column(Name = "partition_type_bit_flags", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public short? PartitionTypeBitFlags { get; set; }

        #region Column Attributes

        /// <summary>
        /// A single character mapped to CHAR(1); null stores no drive letter at all.
        /// </summary>
        [Column(Name = "root_directory_drive_letter", DbType = "CHAR(1)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public char? RootDirectoryDriveLetter { get; set; }

        #region Column Attributes

        /// <summary>
        /// BIGINT gives this flag field 64 bits, four times the width of PartitionTypeBitFlags.
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public long? MonitorTypeBitFlags { get; set; }

        #region Column Attributes

        /// <summary>
        /// CanBeNull is not given, but the int? property type already lets the column hold null.
        /// </summary>
        [Column(Name = "machine_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int? MachineBitFlags { get; set; }

        #region Column Attributes

        [Column(Name = "virtualization_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte? VirtualizationTypeId { get; set; }

        #region Associations

        /// <summary>
        /// VirtualizationTypeId joins to MachineVirtualizationType's primary key; null leaves the
        /// reference empty.
        /// </summary>
        [Association(Storage = "_machineVirtualizationTypeRef", ThisKey = "VirtualizationTypeId")]

        #endregion

        public MachineVirtualizationType MachineVirtualizationType
        {
            get
            {
                return this._machineVirtualizationTypeRef.Entity;
            }
            set
            {
                this._machineVirtualizationTypeRef.Entity = value;
            }
        }

        #region Column Attributes

        [Column(Name = "hardware_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte? HardwareTypeId { get; set; }

        #region Associations

        [Association(Storage = "_machineHardwareTypeRef", ThisKey = "HardwareTypeId")]

        #endregion

        public MachineHardwareType MachineHardwareType
        {
            get
            {
                return this._machineHardwareTypeRef.Entity;
            }
            set
            {
                this._machineHardwareTypeRef.Entity = value;
            }
        }

        #region Column Attributes

        [Column(Name = "os_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte OSTypeId { get; set; }

        #region Associations

        /// <summary>
        /// The join uses OSTypeId against MachineOperatingSystemFlavor's primary key Id, not
        /// against that class's own os_type_id column.
        /// </summary>
        [Association(Storage = "_machineOperatingSystemFlavorRef", ThisKey = "OSTypeId")]

        #endregion

        public MachineOperatingSystemFlavor MachineOperatingSystemFlavor
        {
            get
            {
                return this._machineOperatingSystemFlavorRef.Entity;
            }
            set
            {
                this._machineOperatingSystemFlavorRef.Entity = value;
            }
        }

        #region Associations

        /// <summary>
        /// ThisKey is left out, so this machine's Id is matched against each ApplicationMachine's
        /// MachineId.
        /// </summary>
        [Association(Storage = "_applicationMachineSet", OtherKey = "MachineId")]

        #endregion

        public EntitySet<ApplicationMachine> ApplicationMachine
        {
            get { return this._applicationMachineSet; }
            // Assign replaces the contents of the existing set with the given items, so LINQ to
            // SQL keeps tracking the same set instance.
            set { this._applicationMachineSet.Assign(value); }
        }

        #region Column Attributes

        /// <summary>
        /// A non-nullable int, so a new Machine inserts 0 here unless the property is set.
        /// </summary>
        [Column(Name = "number_of_cores", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int NumberOfCores { get; set; }

        #region Column Attributes

        [Column(Name = "memory_capacity", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int MemoryCapacity { get; set; }

        #region Column Attributes

        /// <summary>
        /// A fixed-length CHAR(12). SQL Server pads shorter values with trailing spaces, so values
        /// read back can differ from the ones written.
        /// </summary>
        [Column(Name = "mac_address", DbType = "CHAR(12)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string MACAddress { get; set; }

        #region Column Attributes

        [Column(Name = "node_ip_address_internal", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeIPAddressInternal { get; set; }

        #region Column Attributes

        [Column(Name = "node_ip_address_external", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeIPAddressExternal { get; set; }

        #region Column Attributes

        [Column(Name = "node_ip_address_proxy", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeIPAddressProxy { get; set; }

        #region Column Attributes

        [Column(Name = "node_ip_address_dns", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeIPAddressDns { get; set; }

        #region Column Attributes

        /// <summary>
        /// Chrome versions may be up to 255 characters, while the IE and node versions below are
        /// limited to 32. Longer strings make SQL Server reject the insert or update.
        /// </summary>
        [Column(Name = "node_browser_version_chrome", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeBrowserVersionChrome { get; set; }

        #region Column Attributes

        [Column(Name = "node_browser_version_ie", DbType = "VARCHAR(32)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeBrowserVersionIE { get; set; }

        #region Column Attributes

        [Column(Name = "node_version", DbType = "VARCHAR(32)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string NodeVersion { get; set; }

        #region Column Attributes

        [Column(Name = "proxy_setting_ip_address", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string ProxySettingIpAddress { get; set; }

        #region Column Attributes

        [Column(Name = "proxy_setting_username", DbType = "VARCHAR(128)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string ProxySettingUsername { get; set; }

        #region Column Attributes

        [Column(Name = "proxy_setting_port", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int? ProxySettingPort { get; set; }

        #region Column Attributes

        /// <summary>
        /// TINYINT holds 0 to 255, the same range as byte, and null is allowed.
        /// </summary>
        [Column(Name = "proxy_setting_status", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte? ProxySettingStatus { get; set; }

        #region Column Attributes

        [Column(Name = "dns_setting_default_dhcp", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte? DnsSettingDefaultDhcp { get; set; }

        #region Column Attributes

        [Column(Name = "dns_setting_ip_address_one", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string DnsSettingIpAddressOne { get; set; }

        #region Column Attributes

        [Column(Name = "dns_setting_ip_address_two", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string DnsSettingIpAddressTwo { get; set; }

        #region Column Attributes

        [Column(Name = "node_last_troubleshoot_time", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public DateTime? NodeLastTroubleshootTime { get; set; }

        #region Column Attributes

        [Column(Name = "node_last_feedback_change_time", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public DateTime? NodeLastFeedbackChangeTime { get; set; }

        #region Column Attributes

        /// <summary>
        /// The database does not generate this value, so it must be set before submit. A default
        /// DateTime with year 1 falls below the DATETIME range, which starts in 1753.
        /// UpdateCheck.Never keeps it out of conflict detection.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime ChangeDate { get; set; }

        #region Column Attributes

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]

        #endregion

        public int? ChangeContactId { get; set; }

        #region Column Attributes

        /// <summary>
        /// The database fills this on insert, and AutoSync copies the stored value back. Any value
        /// set beforehand is not sent.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime CreateDate { get; set; }

        #region Column Attributes

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]

        #endregion

        public int? CreateContactId { get; set; }

    }
}
