/*
 * Maps wpt_device rows that place a device in a folder and select its device type, plus optional
 * browser, connection and resolution types, by id. The types of these ids match the keys of
 * WptDeviceType, WptBrowserType, WptConnectionType and WptDeviceResolutionType. It declares
 * ICreateDate, and ChangeLogId widens the int key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_device")]
    public class WptDevice : IDataObject, ICreateDate
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("folder_id")]
        public int FolderId { get; set; }

        [Column("device_type_id")]
        public short DeviceTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Here CreateDate, not ChangeDate, is preset to the local DateTime.Now at construction;
        /// ChangeDate stays DateTime.MinValue until it is set.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; } = DateTime.Now;

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("browser_type_id")]
        public short? BrowserTypeId { get; set; }

        [Column("connection_type_id")]
        public short? ConnectionTypeId { get; set; }

        [Column("device_resolution_type_id")]
        public byte? DeviceResolutionTypeId { get; set; }
        
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        public long ChangeLogId => Id;

    }
}
