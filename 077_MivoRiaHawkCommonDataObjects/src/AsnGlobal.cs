/*
 * Maps the asn_global table for LINQ to SQL, holding a caller-assigned id, a name and a create
 * date.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a ASN Global.
    /// </summary>
    [Table(Name = "asn_global")]
    public class AsnGlobal
    {
        /// <summary>
        /// IsDbGenerated is false, so the caller must supply the key.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = false, CanBeNull = false)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// This date is not database-generated, so the caller must set it.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
