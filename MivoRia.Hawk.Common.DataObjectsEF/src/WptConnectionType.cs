/*
 * Maps wpt_connection_type rows: a name, upload and download speeds, a round-trip time, create and
 * change dates, and a SaaS flag. ChangeLogId widens the short key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_connection_type")]
    public class WptConnectionType : IDataObject, ICreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// UploadSpeed reads speed_up and DownloadSpeed below reads speed_down, so the property and
        /// column names differ.
        /// </summary>
        [Column("speed_up")]
        public int UploadSpeed { get; set; }

        [Column("speed_down")]
        public int DownloadSpeed { get; set; }

        [Column("round_trip_time")]
        public short RoundTripTime { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        
        [Column("change_date")]
        public DateTime ChangeDate { get; set; } = DateTime.Now;

        [Column("saas_enabled")]
        public bool SaasEnabled { get; set; } = false;

        public long ChangeLogId => Id;
    }
}
