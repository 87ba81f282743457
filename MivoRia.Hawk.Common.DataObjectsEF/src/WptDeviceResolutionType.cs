/*
 * Maps wpt_device_resolution_type rows that name a resolution with its width and height. There are
 * no change columns, and ChangeLogId widens the byte key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_device_resolution_type")]
    public class WptDeviceResolutionType : IDataObject, ICreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Width and Height are shorts, so each dimension is capped at 32767, and the byte key
        /// allows at most 256 resolution types.
        /// </summary>
        [Column("width")]
        public short Width { get; set; }

        [Column("height")]
        public short Height { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;

    }
}
