/*
 * Maps one row of the wpt_device_resolution_type table to a LINQ to SQL entity holding a name, a
 * width and a height. Id and CreateDate are generated by the database and read back after insert
 * through AutoSync.OnInsert. Name, Width and Height join the optimistic concurrency check only
 * when their values have changed.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_device_resolution_type")]
    public class WptDeviceResolutionType : Interfaces.DataObjects.IDataObject, Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// Exposes Id widened to long, to serve as the IDataObject change-log key.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true,
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "width", DbType = "SMALLINT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public short Width { get; set; }

        [Column(Name = "height", DbType = "SMALLINT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public short Height { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", 
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, 
        UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Nullable and never part of the concurrency check.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", 
        UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
