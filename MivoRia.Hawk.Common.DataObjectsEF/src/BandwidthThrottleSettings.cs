using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// bandwidth_throttle_settings type [Table(bandwidth_throttle_settings)]
    /// </summary>
    [Table("bandwidth_throttle_settings")]
    public class BandwidthThrottleSettings : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// ChangeLogId is a special ID that is the name of the PK on the table
        /// </summary>
        public Int64 ChangeLogId => Id;

		/// <summary>
		/// Id
		/// </summary>
		[Column("id")]
        public Int32 Id { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column("name")]
        public String Name { get; set; }

		/// <summary>
		/// LatencyMSec
		/// </summary>
		[Column("latency_msec")]
        public Int32 LatencyMSec { get; set; }

		/// <summary>
		/// DownloadBitsPerSec
		/// </summary>
		[Column("download_bits_per_sec")]
        public Int32 DownloadBitsPerSec { get; set; }

		/// <summary>
		/// UploadBitsPerSec
		/// </summary>
		[Column("upload_bits_per_sec")]
        public Int32 UploadBitsPerSec { get; set; }

		/// <summary>
		/// ChangeDate
		/// </summary>
		[Column("change_date")]
        public DateTime ChangeDate { get; set; }

		/// <summary>
		/// ChangeContactId
		/// </summary>
		[Column("change_contact_id")]
        public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// CreateDate
		/// </summary>
		[Column("create_date")]
        public DateTime CreateDate { get; set; }

		/// <summary>
		/// CreateContactId
		/// </summary>
		[Column("create_contact_id")]
        public Int32? CreateContactId { get; set; }

	}
}
