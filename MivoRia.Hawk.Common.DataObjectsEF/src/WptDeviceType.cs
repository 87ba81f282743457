/*
 * Maps wpt_device_type rows that describe a device profile. Each holds browser and connection type
 * ids, optional screen size, pixel ratio, user agent and CPU throttle, a platform type, an
 * emulation flag, an optional division, a status, and audit columns. It declares ICreateDate while
 * also holding change columns, and ChangeLogId widens the short key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_device_type")]
    public class WptDeviceType : IDataObject, ICreateDate
    {
        [Column("name")]
        public string Name { get; set; }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short Id { get; set; }

        /// <summary>
        /// Unlike WptDevice, where these ids are nullable, a device type always stores a browser
        /// type id and a connection type id, which default to 0.
        /// </summary>
        [Column("browser_type_id")]
        public short BrowserTypeId { get; set; }

        [Column("connection_type_id")]
        public short ConnectionTypeId { get; set; }

        [Column("screen_res_width")]
        public short? ScreenResWidth { get; set; }

        [Column("screen_res_height")]
        public short? ScreenResHeight { get; set; }

        /// <summary>
        /// PixelRatio and ThrottleCpu are nullable doubles, so they hold fractional values and null
        /// stays distinct from 0.
        /// </summary>
        [Column("pixel_ratio")]
        public double? PixelRatio { get; set; }

        [Column("user_agent")]
        public string UserAgent { get; set; }

        [Column("throttle_cpu")]
        public double? ThrottleCpu { get; set; }

        [Column("platform_type_id")]
        public byte PlatformTypeId { get; set; }

        [Column("is_emulated")]
        public bool IsEmulated { get; set; }

        [Column("division_id")]
        public int? DivisionId { get; set; }

        [Column("status_type_id")]
        [System.ComponentModel.DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;
    }
}
