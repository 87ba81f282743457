/*
 * Maps the machine table, with one row per machine. Each row holds network addresses, hardware,
 * virtualization and OS type ids, core and memory figures, proxy and DNS settings, node-reported
 * versions and times, and change/create audit fields. The type ids are plain byte columns, and the
 * class holds no reference to the rows they identify. ChangeLogId is computed from Id and is not a
 * stored column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("machine")]
    public class Machine : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// The key is generated by the database on insert. ChangeLogId reads it, so an unsaved
        /// machine reports 0 there as well.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("synthetic_population_id")]
        public short? SyntheticPopulationId { get; set; }

        [Column("synthetic_location_id")]
        public short? SyntheticLocationId { get; set; }

        [Column("ip_address")]
        public string IPAddress { get; set; }

        [Column("ip_address_external")]
        public string IPAddressExternal { get; set; }

        /// <summary>
        /// The three bit-flag columns differ in width. PartitionTypeBitFlags fits 16 bits,
        /// MonitorTypeBitFlags 64 and MachineBitFlags 32. All three are nullable, so null is
        /// distinct from 0, which means no bit set.
        /// </summary>
        [Column("partition_type_bit_flags")]
        public short? PartitionTypeBitFlags { get; set; }

        /// <summary>
        /// Holds one character, or null when no drive letter is stored.
        /// </summary>
        [Column("root_directory_drive_letter")]
        public char? RootDirectoryDriveLetter { get; set; }

        [Column("monitor_type_bit_flags")]
        public long? MonitorTypeBitFlags { get; set; }

        [Column("machine_bit_flags")]
        public int? MachineBitFlags { get; set; }

        [Column("virtualization_type_id")]
        public byte? VirtualizationTypeId { get; set; }

        [Column("hardware_type_id")]
        public byte? HardwareTypeId { get; set; }

        /// <summary>
        /// Unlike the other type ids, OSTypeId is not nullable. Every row therefore carries a
        /// value, and a new instance defaults to 0.
        /// </summary>
        [Column("os_type_id")]
        public byte OSTypeId { get; set; }

        /// <summary>
        /// NumberOfCores and MemoryCapacity are non-nullable ints, so an unset value reads 0 rather
        /// than null.
        /// </summary>
        [Column("number_of_cores")]
        public int NumberOfCores { get; set; }

        [Column("memory_capacity")]
        public int MemoryCapacity { get; set; }

        [Column("mac_address")]
        public string MACAddress { get; set; }

        [Column("node_ip_address_internal")]
        public string NodeIPAddressInternal { get; set; }

        [Column("node_ip_address_external")]
        public string NodeIPAddressExternal { get; set; }

        [Column("node_ip_address_proxy")]
        public string NodeIPAddressProxy { get; set; }

        [Column("node_ip_address_dns")]
        public string NodeIPAddressDns { get; set; }

        [Column("node_browser_version_chrome")]
        public string NodeBrowserVersionChrome { get; set; }

        [Column("node_browser_version_ie")]
        public string NodeBrowserVersionIE { get; set; }

        [Column("node_version")]
        public string NodeVersion { get; set; }

        /// <summary>
        /// Proxy address and username are strings, while port and status are nullable. A row can
        /// therefore record an address without a port.
        /// </summary>
        [Column("proxy_setting_ip_address")]
        public string ProxySettingIpAddress { get; set; }

        [Column("proxy_setting_username")]
        public string ProxySettingUsername { get; set; }
        
        [Column("proxy_setting_port")]
        public int? ProxySettingPort { get; set; }
        
        [Column("proxy_setting_status")]
        public byte? ProxySettingStatus { get; set; }

        [Column("dns_setting_default_dhcp")]
        public byte? DnsSettingDefaultDhcp { get; set; }

        [Column("dns_setting_ip_address_one")]
        public string DnsSettingIpAddressOne { get; set; }

        [Column("dns_setting_ip_address_two")]
        public string DnsSettingIpAddressTwo { get; set; }

        /// <summary>
        /// Both node timestamps are nullable, so a machine row can exist without either time.
        /// </summary>
        [Column("node_last_troubleshoot_time")]
        public DateTime? NodeLastTroubleshootTime { get; set; }

        [Column("node_last_feedback_change_time")]
        public DateTime? NodeLastFeedbackChangeTime { get; set; }

        [Column("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// ChangeDate and CreateDate are non-nullable. An instance never assigned them holds
        /// DateTime.MinValue, while the contact ids beside them may stay null.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("synthetic_location_edition_id")]
        public byte? SyntheticLocationEditionId { get; set; }

        /// <summary>
        /// Returns Id widened from int to long, so Id 42 gives 42. It has no setter and no Column
        /// attribute, so EF conventions leave it unmapped.
        /// </summary>
        public long ChangeLogId 
        { 
            get
            {
                return this.Id;
            }            
        }        
    }
}
