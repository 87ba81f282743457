/*
 * LINQ to SQL entity for the dashboard_type lookup table, keyed by a one-byte id.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "dashboard_type")]
    public class DashboardType : IDataObject
    {
        /// <summary>
        /// The database does not generate this key, so an inserted row must already carry its Id.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated=false)]
        public byte Id { get; private set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Description { get; set; }

        /// <summary>
        /// The byte Id widened to long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }
    }
}
