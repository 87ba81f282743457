/*
 * Reads rows from [recent_error_view] through LINQ to SQL as a read-only shape, since every column
 * setter is private and only the mapper fills the properties. No column is marked as primary key,
 * so LINQ to SQL can query these objects but cannot track them for insert or update.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="[recent_error_view]")]
	public class RecentErrorView : IDataObject
    {
        /// <summary>
        /// A constant -1 for every row, not a value read from a column.
        /// </summary>
        public long ChangeLogId
        {
            get { return -1; }
        }
        
        /// <summary>
        /// The id column surfaces here as TestId, and a row with a NULL id loads with TestId null.
        /// </summary>
        [Column(Name="id", DbType="BIGINT")]
        public long? TestId
        {
            get;
            private set;
        }
        
        [Column(Name="name", DbType="VARCHAR(128)")]
        public string TestName
        {
            get;
            private set;
        }
        
        [Column(Name="url", DbType="NVARCHAR(2048)")]
        public string TestUrl
        {
            get;
            private set;
        }
        
        [Column(Name="test_type_display_id", DbType="TINYINT")]
        public byte? DisplayTestTypeId
        {
            get;
            private set;
        }
        
        [Column(Name="monitor_type_id", DbType="TINYINT")]
        public byte? MonitorTypeId
        {
            get;
            private set;
        }
        
        [Column(Name="division_id", DbType="INT", CanBeNull=false)]
        public int? DivisionId
        {
            get;
            private set;
        }
        
        [Column(Name="synthetic_location_id", DbType="SMALLINT")]
        public short? SyntheticLocationId
        {
            get;
            private set;
        }
        
        [Column(Name="report_interval", DbType="DATETIME")]
        public DateTime? ReportInterval
        {
            get;
            private set;
        }
        
        /// <summary>
        /// ErrorCode is the only non-nullable value-type property here, so a NULL in error_code
        /// cannot be loaded into it.
        /// </summary>
        [Column(Name="error_code", DbType="INT", CanBeNull=false)]
        public int ErrorCode
        {
            get;
            private set;
        }
        
        [Column(Name="occurrences", DbType="INT")]
        public int? Occurrences
        {
            get;
            private set;
        }
    }
}
