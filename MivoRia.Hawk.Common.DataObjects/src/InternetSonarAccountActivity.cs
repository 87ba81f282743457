/*
 * Holds one row of per-service activity and points figures, with each property bound to a named
 * result column through LINQ to SQL Column attributes.
 */
using System;

using System.Data.Linq.Mapping;
using System.Runtime.CompilerServices;

using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class InternetSonarAccountActivity : IDataObject
    {
        /// <summary>
        /// Rows have no change-log identity: the getter always yields -1 and assignments are
        /// discarded.
        /// </summary>
        public Int64 ChangeLogId { get => -1; set { } }

        #region Table Column Definitions

        [Column(Name = "distinct_services", DbType = "INT")]
        public int? DistinctServices { get; set; }

        [Column(Name = "distinct_days", DbType = "INT")]
        public int? DistinctDays { get; set; }

        [Column(Name = "report_interval", DbType = "DATETIME")]
        public DateTime? ReportInterval { get; set; }

        [Column(Name = "service_id", DbType = "INT")]
        public int? ServiceId { get; set; }

        [Column(Name = "service_name", DbType = "NVARCHAR(255)")]
        public string ServiceName { get; set; }

        [Column(Name = "division_id", DbType = "INT")]
        public int? DivisionId { get; set; }

        [Column(Name = "division_name", DbType = "NVARCHAR(255)")]
        public string DivisionName { get; set; }

        /// <summary>
        /// The attribute Name, not the property name, binds this property to is_default_for_object,
        /// so keep the Name when renaming.
        /// </summary>
        [Column(Name = "is_default_for_object", DbType = "BIT")]
        public bool? IsDefaultDivision { get; set; }

        /// <summary>
        /// Points is the only non-nullable column, so a NULL in points cannot be held here.
        /// </summary>
        [Column(Name = "points", DbType = "FLOAT")]
        public double Points { get; set; }

        #endregion
     }
}
