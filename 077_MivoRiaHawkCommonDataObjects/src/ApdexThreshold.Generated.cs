/*
 * Maps a row of apdex_threshold for LINQ to SQL. Each row holds a database-generated key and
 * mostly nullable ids naming an object, monitor type, indicator, sub-object and report type. It
 * also holds a required metric type and status, two nullable REAL thresholds, and audit columns.
 * The key and creation date come back from the database after insert, while the change date and
 * contact ids are set by the caller. It implements IDataObject, IChangeAndCreateDate and
 * ICreateDate, and ChangeLogId widens the int key to a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="apdex_threshold")]
    public class ApdexThreshold : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Computed from Id and not mapped, e.g. Id 42 gives 42L; before insert it reflects the
        /// unsaved key 0.
        /// </summary>
        public long ChangeLogId => Id;

        private int _Id;

        /// <summary>
        /// All six scoping ids below are nullable, so null is a state distinct from 0 in each; the
        /// lifted != in their setters treats null to null as unchanged and null to 0 as a change.
        /// </summary>
        private System.Nullable<byte> _ObjectTypeId;

        private System.Nullable<long> _ObjectId;

        private System.Nullable<byte> _MonitorTypeId;

        private System.Nullable<int> _IndicatorId;

        private System.Nullable<byte> _SubObjectTypeId;

        private System.Nullable<int> _SubObjectId;

        /// <summary>
        /// The only non-null id besides the status: a short matching SMALLINT, so it must fit
        /// within -32768 to 32767.
        /// </summary>
        private short _PartitionTestReportMetricTypeId;

        private byte _StatusTypeId;

        /// <summary>
        /// Both thresholds are nullable floats; a row can hold either, both or neither, and nothing
        /// here orders one relative to the other.
        /// </summary>
        private System.Nullable<float> _Threshold;

        private System.Nullable<float> _ToleratingThreshold;

        private System.Nullable<byte> _ReportTypeId;

        private System.DateTime _ChangeDate;

        private System.Nullable<int> _ChangeContactId;

        private System.DateTime _CreateDate;

        private System.Nullable<int> _CreateContactId;

        /// <summary>
        /// Assigned by the database on insert and read back through AutoSync.OnInsert; it is 0 on a
        /// new object until the row is submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", Storage="_Id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", Storage="_ObjectTypeId", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> ObjectTypeId
        {
            get
            {
                return this._ObjectTypeId;
            }
            set
            {
                if ((this._ObjectTypeId != value))
                {
                    this._ObjectTypeId = value;
                }
            }
        }

        /// <summary>
        /// A BIGINT, so it can hold ids beyond the INT range used by SubObjectId.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", Storage="_ObjectId", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<long> ObjectId
        {
            get
            {
                return this._ObjectId;
            }
            set
            {
                if ((this._ObjectId != value))
                {
                    this._ObjectId = value;
                }
            }
        }

        /// <summary>
        /// CanBeNull=true only restates what the nullable type already allows.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_id", Storage="_MonitorTypeId", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> MonitorTypeId
        {
            get
            {
                return this._MonitorTypeId;
            }
            set
            {
                if ((this._MonitorTypeId != value))
                {
                    this._MonitorTypeId = value;
                }
            }
        }

        /// <summary>
        /// IndicatorId and SubObjectId are INT-sized, while the type ids beside them are TINYINT
        /// bytes limited to 0 to 255.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="indicator_id", Storage="_IndicatorId", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> IndicatorId
        {
            get
            {
                return this._IndicatorId;
            }
            set
            {
                if ((this._IndicatorId != value))
                {
                    this._IndicatorId = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="sub_object_type_id", Storage="_SubObjectTypeId", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> SubObjectTypeId
        {
            get
            {
                return this._SubObjectTypeId;
            }
            set
            {
                if ((this._SubObjectTypeId != value))
                {
                    this._SubObjectTypeId = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="sub_object_id", Storage="_SubObjectId", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> SubObjectId
        {
            get
            {
                return this._SubObjectId;
            }
            set
            {
                if ((this._SubObjectId != value))
                {
                    this._SubObjectId = value;
                }
            }
        }

        /// <summary>
        /// Declared non-null, so a default object inserts 0 here unless the caller sets it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="partition_test_report_metric_type_id", Storage="_PartitionTestReportMetricTypeId", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short PartitionTestReportMetricTypeId
        {
            get
            {
                return this._PartitionTestReportMetricTypeId;
            }
            set
            {
                if ((this._PartitionTestReportMetricTypeId != value))
                {
                    this._PartitionTestReportMetricTypeId = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", Storage="_StatusTypeId", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get
            {
                return this._StatusTypeId;
            }
            set
            {
                if ((this._StatusTypeId != value))
                {
                    this._StatusTypeId = value;
                }
            }
        }

        /// <summary>
        /// REAL maps to a 32-bit float, so a stored value keeps about seven significant digits.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold", Storage="_Threshold", DbType="REAL", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<float> Threshold
        {
            get
            {
                return this._Threshold;
            }
            set
            {
                // A lifted comparison: 1.5f to null or null to 1.5f counts as a change and writes,
                // while null to null does not.
                if ((this._Threshold != value))
                {
                    this._Threshold = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="tolerating_threshold", Storage="_ToleratingThreshold", DbType="REAL", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<float> ToleratingThreshold
        {
            get
            {
                return this._ToleratingThreshold;
            }
            set
            {
                if ((this._ToleratingThreshold != value))
                {
                    this._ToleratingThreshold = value;
                }
            }
        }

        /// <summary>
        /// A nullable TINYINT; null leaves the row without a report type id.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_type_id", Storage="_ReportTypeId", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<byte> ReportTypeId
        {
            get
            {
                return this._ReportTypeId;
            }
            set
            {
                if ((this._ReportTypeId != value))
                {
                    this._ReportTypeId = value;
                }
            }
        }

        /// <summary>
        /// Required but not generated, so the caller must set it before each insert; the default
        /// DateTime, year 1, lies below the 1753 start of SQL Server DATETIME, and
        /// UpdateCheck.Never leaves it out of the concurrency check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", Storage="_ChangeDate", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime ChangeDate
        {
            get
            {
                return this._ChangeDate;
            }
            set
            {
                if ((this._ChangeDate != value))
                {
                    this._ChangeDate = value;
                }
            }
        }

        /// <summary>
        /// WhenChanged puts this column in the update concurrency check only when it was changed,
        /// whereas the two dates never take part.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", Storage="_ChangeContactId", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> ChangeContactId
        {
            get
            {
                return this._ChangeContactId;
            }
            set
            {
                if ((this._ChangeContactId != value))
                {
                    this._ChangeContactId = value;
                }
            }
        }

        /// <summary>
        /// Unlike ChangeDate, this is filled by the database and read back after insert, so a value
        /// set beforehand is replaced.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", Storage="_CreateDate", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                if ((this._CreateDate != value))
                {
                    this._CreateDate = value;
                }
            }
        }

        /// <summary>
        /// Not filled by the database, so it stays null unless the caller sets it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", Storage="_CreateContactId", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> CreateContactId
        {
            get
            {
                return this._CreateContactId;
            }
            set
            {
                if ((this._CreateContactId != value))
                {
                    this._CreateContactId = value;
                }
            }
        }
    }
}
