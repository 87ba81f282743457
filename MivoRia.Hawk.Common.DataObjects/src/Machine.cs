/*
 * Maps one row of the machine table for LINQ to SQL, covering hardware, network, proxy, DNS and
 * node details plus audit dates and contacts. Five foreign key columns each pair with an
 * EntityRef-backed property that resolves the referenced row, and an EntitySet collects
 * ApplicationMachine rows whose MachineId matches Id. Id and CreateDate are filled by the database
 * on insert and copied back, while ChangeDate must be set by the caller. ChangeLogId is an
 * unmapped read-only view of Id.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace  MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="machine")]
    public class Machine : IDataObject,  IChangeAndCreateDate,  ICreateDate

    {

        /// <summary>
        /// Backing stores for the association properties; each is named in a Storage setting, so
        /// LINQ to SQL sets these fields directly and the names must match those settings.
        /// </summary>
        private EntityRef<MachineHardwareType> _machineHardwareTypeRef;
        private EntityRef<SyntheticLocation> _syntheticLocationRef;
        private EntityRef<SyntheticPopulation> _syntheticPopulationRef;
        private EntityRef<MachineVirtualizationType> _machineVirtualizationTypeRef;
        private EntityRef<MachineOperatingSystemFlavor> _machineOperatingSystemFlavorRef;
        private EntitySet<ApplicationMachine> _applicationMachineSet;

        /// <summary>
        /// Every reference starts empty, so Entity reads null until a DataContext attaches a loader
        /// or a caller assigns one; the application set starts as a new empty collection that
        /// Assign later refills.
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

        #region Virtual Data Mappers


        /// <summary>
        /// Has no Column attribute, so it is not mapped; it returns Id widened to long, e.g. Id 42
        /// gives 42L, and it reads 0 until the insert syncs Id back.
        /// </summary>
        public long ChangeLogId 
        {
            get 
            {
                return Id;
            }
        }

        #endregion

        #region Regular Data Mappers

        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync = AutoSync.OnInsert)]
        public int Id 
        {
            get; 
            set; 
        }

        /// <summary>
        /// WhenChanged puts this column's original value into the update's conflict check only when
        /// the property was modified, which holds for most columns in this class.
        /// </summary>
        [Column(Name="name", DbType="VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// CanBeNull is not set, so the column counts as nullable by default, as with IPAddress and
        /// NodeIPAddressInternal.
        /// </summary>
        [Column(Name="description", DbType="NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            get;
            set;
        }

        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// SMALLINT maps to short, so keys range from -32768 to 32767; a null key leaves
        /// SyntheticPopulation reading null.
        /// </summary>
        [Column(Name="synthetic_population_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? SyntheticPopulationId
        {
            get;
            set;
        }

        /// <summary>
        /// Like the other association setters here, this only stores the entity and leaves
        /// SyntheticPopulationId as it is, so the key and the reference must be kept in step by the
        /// caller.
        /// </summary>
        [Association(Storage = "_syntheticPopulationRef", ThisKey = "SyntheticPopulationId")]

        public SyntheticPopulation SyntheticPopulation
        {
            get => _syntheticPopulationRef.Entity;
            set => _syntheticPopulationRef.Entity = value;
        }

        /// <summary>
        /// Nullable SMALLINT key for SyntheticLocation; a null value leaves that reference empty.
        /// </summary>
        [Column(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? SyntheticLocationId
        {
            get; 
            set; 
        }

        [Association(Storage = "_syntheticLocationRef", ThisKey = "SyntheticLocationId")]

        public SyntheticLocation SyntheticLocation
        {
            get => _syntheticLocationRef.Entity;
            set => _syntheticLocationRef.Entity = value;
        }

        [Column(Name="ip_address", DbType="VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string IPAddress
        {
            get;
            set;
        }

        [Column(Name="ip_address_external", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IPAddressExternal
        {
            get;
            set;
        }

        /// <summary>
        /// SMALLINT holds at most 16 flag bits; this class passes the value through and does not
        /// interpret the bits.
        /// </summary>
        [Column(Name="partition_type_bit_flags", DbType="SMALLINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PartitionTypeBitFlags
        {
            get;
            set;
        }

        /// <summary>
        /// CHAR(1) maps to a nullable char, so a single character is stored and null means none is
        /// set.
        /// </summary>
        [Column(Name="root_directory_drive_letter", DbType="CHAR(1)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public char? RootDirectoryDriveLetter
        {
            get;
            set;
        }

        /// <summary>
        /// BIGINT gives room for 64 flag bits, again stored without interpretation.
        /// </summary>
        [Column(Name="monitor_type_bit_flags", DbType="BIGINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MonitorTypeBitFlags
        {
            get;
            set;
        }

        /// <summary>
        /// INT gives room for 32 flag bits.
        /// </summary>
        [Column(Name="machine_bit_flags", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int?  MachineBitFlags
        {
            get;
            set;
        }



        [Column(Name="virtualization_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? VirtualizationTypeId
        {
            get;
            set;
        }

        [Association(Storage = "_machineVirtualizationTypeRef", ThisKey = "VirtualizationTypeId")]
        public MachineVirtualizationType MachineVirtualizationType
        {
            get => _machineVirtualizationTypeRef.Entity;
            set => _machineVirtualizationTypeRef.Entity = value;
        }

        [Column(Name="hardware_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? HardwareTypeId
        {
            get;
            set;
        }

        [Association(Storage = "_machineHardwareTypeRef", ThisKey = "HardwareTypeId")]
        public MachineHardwareType MachineHardwareType
        {
            get => _machineHardwareTypeRef.Entity;
            set => _machineHardwareTypeRef.Entity = value;
        }

        /// <summary>
        /// Unlike the other lookup keys, OSTypeId is a non-nullable byte, so every row carries a
        /// value and a new Machine holds 0 unless it is set.
        /// </summary>
        [Column(Name="os_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte OSTypeId
        {
            get;
            set;
        }

        [Association(Storage = "_machineOperatingSystemFlavorRef", ThisKey = "OSTypeId")]
        public MachineOperatingSystemFlavor MachineOperatingSystemFlavor
        {
            get => _machineOperatingSystemFlavorRef.Entity;
            set => _machineOperatingSystemFlavorRef.Entity = value;
        }



        /// <summary>
        /// No ThisKey is given, so ApplicationMachine rows match this Id through their MachineId;
        /// the setter's Assign refills the existing set.
        /// </summary>
        [Association(Storage = "_applicationMachineSet", OtherKey = "MachineId")]
        public EntitySet<ApplicationMachine> ApplicationMachine
        {
            get => _applicationMachineSet;
            set => _applicationMachineSet.Assign(value);
        }

        /// <summary>
        /// Non-nullable INT, so a new Machine sends 0 unless a value is set.
        /// </summary>
        [Column(Name="number_of_cores", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int NumberOfCores
        {
            get;
            set;
        }

        [Column(Name="memory_capacity", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int MemoryCapacity
        {
            get;
            set;
        }

        /// <summary>
        /// CHAR(12) is fixed-length, so SQL Server pads shorter values with spaces; the length is
        /// not checked by this class.
        /// </summary>
        [Column(Name="mac_address", DbType="CHAR(12)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string MACAddress
        {
            get;
            set;
        }

        [Column(Name="node_ip_address_internal", DbType="VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeIPAddressInternal
        {
            get;
            set;
        }

        [Column(Name="node_ip_address_external", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeIPAddressExternal
        {
            get;
            set;
        }

        [Column(Name="node_ip_address_proxy", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeIPAddressProxy
        {
            get;
            set;
        }

        [Column(Name="node_ip_address_dns", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeIPAddressDns
        {
            get;
            set;
        }

        [Column(Name="node_browser_version_chrome", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeBrowserVersionChrome
        {
            get;
            set;
        }

        [Column(Name="node_browser_version_ie", DbType="VARCHAR(32)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeBrowserVersionIE
        {
            get; 
            set;
        }

        [Column(Name="node_version", DbType="VARCHAR(32)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string NodeVersion
        {
            get;
            set;
        }

        [Column(Name="proxy_setting_ip_address", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ProxySettingIpAddress
        {
            get;
            set;
        }

        [Column(Name="proxy_setting_username", DbType="VARCHAR(128)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ProxySettingUsername
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable INT; no port range is checked here.
        /// </summary>
        [Column(Name="proxy_setting_port", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ProxySettingPort
        {
            get;
            set;
        }

        /// <summary>
        /// TINYINT keeps values from 0 to 255; this class does not interpret them.
        /// </summary>
        [Column(Name="proxy_setting_status", DbType="TINYINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ProxySettingStatus
        {
            get;
            set;
        }

        [Column(Name="dns_setting_default_dhcp", DbType="TINYINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DnsSettingDefaultDhcp
        {
            get;
            set;
        }

        [Column(Name="dns_setting_ip_address_one", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DnsSettingIpAddressOne
        {
            get;
            set;
        }

        [Column(Name="dns_setting_ip_address_two", DbType="VARCHAR(64)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DnsSettingIpAddressTwo
        {
            get;
            set;
        }

        [Column(Name="node_last_troubleshoot_time", DbType="DATETIME", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? NodeLastTroubleshootTime
        {
            get;
            set;
        }

        [Column(Name="node_last_feedback_change_time", DbType="DATETIME", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? NodeLastFeedbackChangeTime
        {
            get;
            set;
        }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the optimistic conflict check, so a different
        /// date in the database does not fail an update; it is not generated, so callers set it.
        /// </summary>
        [Column(Name="change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike most mutable columns here, the contact ids use UpdateCheck.Never and are left out
        /// of conflict detection as well.
        /// </summary>
        [Column(Name="change_contact_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId
        {
            get;
            set;
        }

        /// <summary>
        /// The database supplies this value on insert and AutoSync.OnInsert copies it back; a value
        /// set before the insert is not the one stored.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull = false, IsDbGenerated=true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }

        [Column(Name="create_contact_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId
        {
            get;
            set;
        }


        #endregion

    }


}
