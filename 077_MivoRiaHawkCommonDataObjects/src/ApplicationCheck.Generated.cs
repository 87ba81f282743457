/*
 * Maps a row of application_check for LINQ to SQL. Each row is a named check tied to a required
 * object type id and object id. It carries an email address, an optional message, option flags,
 * and reminder and trigger intervals in minutes. It also carries bounds on observation counts and
 * history span, and a threshold with an operator type id. The database assigns only the key; both
 * dates and both contact ids are written from the object. ChangeLogId widens the int key to a long
 * for IDataObject.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    
    /// <summary>
    /// Implements IDataObject, IChangeAndCreateDate and ICreateDate; of its members, only
    /// ChangeLogId has no column.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name="application_check")]
    public class ApplicationCheck : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Unmapped; for a new object it returns 0 until the insert reports the generated Id.
        /// </summary>
        public long ChangeLogId => Id;

        private int _Id;

        /// <summary>
        /// Unlike the other object-scoped classes here, the object type id and object id are
        /// required, not nullable.
        /// </summary>
        private byte _ObjectTypeId;

        /// <summary>
        /// A nullable short, so null is distinct from 0 with no bits set; SMALLINT gives 16 bits,
        /// and setting the top bit makes the value negative.
        /// </summary>
        private System.Nullable<short> _PartitionTypeBitFlags;

        private long _ObjectId;

        private string _Name;

        private byte _StatusTypeId;

        private string _Email;

        private string _Message;

        /// <summary>
        /// A non-null set of 32 option bits; a new object stores 0, all bits clear, unless it is
        /// set.
        /// </summary>
        private int _ApplicationCheckFlags;

        /// <summary>
        /// Both interval fields are plain minutes; nothing here rejects 0 or negative values.
        /// </summary>
        private int _ReminderFrequencyMinutes;

        private int _CheckTriggerFrequencyMinutes;

        private byte _DataTypeId;

        /// <summary>
        /// Min and max pairs are stored independently with no cross-check here; e.g.
        /// MinObservations 10 with MaxObservations 5 is accepted by this class.
        /// </summary>
        private int _MaxObservations;

        private int _MinObservations;

        private int _MaxHistoryMinutes;

        private int _MinHistoryMinutes;

        /// <summary>
        /// A non-null REAL, unlike the nullable thresholds in apdex_threshold; a new object holds
        /// 0.
        /// </summary>
        private float _Threshold;

        private byte _TriggerOperatorTypeId;

        private System.DateTime _ChangeDate;

        private System.Nullable<int> _ChangeContactId;

        private System.DateTime _CreateDate;

        private System.Nullable<int> _CreateContactId;

        /// <summary>
        /// Database-assigned key, omitted from the INSERT and read back by AutoSync.OnInsert;
        /// DbType uses lower-case type names in this class.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", Storage="_Id", DbType="int", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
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

        /// <summary>
        /// Required: a byte, so a new object stores 0 unless the caller sets it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", Storage="_ObjectTypeId", DbType="tinyint", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte ObjectTypeId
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="partition_type_bit_flags", Storage="_PartitionTypeBitFlags", DbType="smallint", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<short> PartitionTypeBitFlags
        {
            get
            {
                return this._PartitionTypeBitFlags;
            }
            set
            {
                if ((this._PartitionTypeBitFlags != value))
                {
                    this._PartitionTypeBitFlags = value;
                }
            }
        }

        /// <summary>
        /// A BIGINT, wider than the int key of this table.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", Storage="_ObjectId", DbType="bigint", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public long ObjectId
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
        /// Unicode, at most 255 characters and non-null; the setter enforces none of these.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", Storage="_Name", DbType="nvarchar(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this._Name = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", Storage="_StatusTypeId", DbType="tinyint", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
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
        /// Non-null and at most 255 characters; the setter stores any string, with no format check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="email", Storage="_Email", DbType="nvarchar(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if ((this._Email != value))
                {
                    this._Email = value;
                }
            }
        }

        /// <summary>
        /// The one nullable text column here, holding up to 2048 Unicode characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="message", Storage="_Message", DbType="nvarchar(2048)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Message
        {
            get
            {
                return this._Message;
            }
            set
            {
                if ((this._Message != value))
                {
                    this._Message = value;
                }
            }
        }

        /// <summary>
        /// Stored and compared as a whole int; single bits change only by masking, e.g. flags | 4
        /// sets bit 2 and flags &amp; ~4 clears it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="application_check_flags", Storage="_ApplicationCheckFlags", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int ApplicationCheckFlags
        {
            get
            {
                return this._ApplicationCheckFlags;
            }
            set
            {
                if ((this._ApplicationCheckFlags != value))
                {
                    this._ApplicationCheckFlags = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="reminder_frequency_minutes", Storage="_ReminderFrequencyMinutes", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int ReminderFrequencyMinutes
        {
            get
            {
                return this._ReminderFrequencyMinutes;
            }
            set
            {
                if ((this._ReminderFrequencyMinutes != value))
                {
                    this._ReminderFrequencyMinutes = value;
                }
            }
        }

        /// <summary>
        /// Minutes held as an int, so the largest value is 2147483647; nothing converts it to a
        /// TimeSpan here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="check_trigger_frequency_minutes", Storage="_CheckTriggerFrequencyMinutes", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int CheckTriggerFrequencyMinutes
        {
            get
            {
                return this._CheckTriggerFrequencyMinutes;
            }
            set
            {
                if ((this._CheckTriggerFrequencyMinutes != value))
                {
                    this._CheckTriggerFrequencyMinutes = value;
                }
            }
        }

        /// <summary>
        /// A required TINYINT; a new object stores 0 unless it is set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_type_id", Storage="_DataTypeId", DbType="tinyint", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte DataTypeId
        {
            get
            {
                return this._DataTypeId;
            }
            set
            {
                if ((this._DataTypeId != value))
                {
                    this._DataTypeId = value;
                }
            }
        }

        /// <summary>
        /// A count of observations, not a duration, unlike the history pair below.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_observations", Storage="_MaxObservations", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxObservations
        {
            get
            {
                return this._MaxObservations;
            }
            set
            {
                if ((this._MaxObservations != value))
                {
                    this._MaxObservations = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="min_observations", Storage="_MinObservations", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MinObservations
        {
            get
            {
                return this._MinObservations;
            }
            set
            {
                if ((this._MinObservations != value))
                {
                    this._MinObservations = value;
                }
            }
        }

        /// <summary>
        /// History bounds are counted in minutes, e.g. 1440 covers one day.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_history_minutes", Storage="_MaxHistoryMinutes", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxHistoryMinutes
        {
            get
            {
                return this._MaxHistoryMinutes;
            }
            set
            {
                if ((this._MaxHistoryMinutes != value))
                {
                    this._MaxHistoryMinutes = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="min_history_minutes", Storage="_MinHistoryMinutes", DbType="int", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MinHistoryMinutes
        {
            get
            {
                return this._MinHistoryMinutes;
            }
            set
            {
                if ((this._MinHistoryMinutes != value))
                {
                    this._MinHistoryMinutes = value;
                }
            }
        }

        /// <summary>
        /// Mapped to REAL, a 32-bit float, so about seven significant digits survive; e.g. 0.1f
        /// stores as roughly 0.100000001.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold", Storage="_Threshold", DbType="real", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public float Threshold
        {
            get
            {
                return this._Threshold;
            }
            set
            {
                // NaN never compares equal, so assigning NaN always writes; 0.0f and -0.0f compare
                // equal, so switching between them skips the write.
                if ((this._Threshold != value))
                {
                    this._Threshold = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_operator_type_id", Storage="_TriggerOperatorTypeId", DbType="tinyint", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte TriggerOperatorTypeId
        {
            get
            {
                return this._TriggerOperatorTypeId;
            }
            set
            {
                if ((this._TriggerOperatorTypeId != value))
                {
                    this._TriggerOperatorTypeId = value;
                }
            }
        }

        /// <summary>
        /// Required and not generated, so the caller must set it; the default DateTime, year 1,
        /// lies below the 1753 start of SQL Server DATETIME.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", Storage="_ChangeDate", DbType="datetime", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
        /// Unlike the same column in the Apdex and template classes, UpdateCheck.Never keeps this
        /// contact id out of the concurrency check even when it changes.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", Storage="_ChangeContactId", DbType="int", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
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
        /// AutoSync.OnInsert without IsDbGenerated: the caller's value is sent in the INSERT, and
        /// the value the database holds afterwards is then read back into this field.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", Storage="_CreateDate", DbType="datetime", AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
        /// Nullable and written only from the object; UpdateCheck.Never leaves it out of the update
        /// concurrency check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", Storage="_CreateContactId", DbType="int", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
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
