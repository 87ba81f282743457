/*
 * Maps one row of the bandwidth_throttle_settings table to an object for LINQ to SQL, holding a
 * named latency setting and download and upload rates. The Table and Column attributes carry the
 * whole mapping. Every column except the two contact ids is declared non-nullable, matching the
 * value-typed and string properties.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "bandwidth_throttle_settings")]
    public class BandwidthThrottleSettings : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Read-only and without a Column attribute, so LINQ to SQL does not map it; it returns Id
        /// widened from int to long.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        /// <summary>
        /// IsDbGenerated keeps Id out of the INSERT, and AutoSync.OnInsert copies the
        /// database-assigned key back, so an Id of 0 on a new object becomes the stored key after
        /// submission.
        /// </summary>
        [Column(Name = "id", DbType = "int", CanBeNull = false, IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "nvarchar(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "latency_msec", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int LatencyMSec { get; set; }

        [Column(Name = "download_bits_per_sec", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DownloadBitsPerSec { get; set; }

        [Column(Name = "upload_bits_per_sec", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int UploadBitsPerSec { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
