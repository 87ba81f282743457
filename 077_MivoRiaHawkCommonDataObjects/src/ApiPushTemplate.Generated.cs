/*
 * Maps a row of api_push_template for LINQ to SQL. Each row is a named template with its body
 * stored as Unicode text in FormatData, a template type and format type, a status, an optional
 * object type id and object id pair, and audit columns. The database assigns the key and creation
 * date on insert; the change date must be set by the caller. ChangeLogId widens the int key to a
 * long for IDataObject.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="api_push_template")]
    public class ApiPushTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Not mapped to a column and read-only; for a new object it is 0 until the insert returns
        /// the generated Id.
        /// </summary>
        public long ChangeLogId => Id;

        private int _Id;

        private System.Nullable<byte> _ObjectTypeId;

        private System.Nullable<long> _ObjectId;

        private byte _ApiPushTemplateTypeId;

        private string _Name;

        private byte _StatusTypeId;

        private string _FormatData;

        private byte _FormatTypeId;

        private System.DateTime _ChangeDate;

        private System.Nullable<int> _ChangeContactId;

        private System.DateTime _CreateDate;

        private System.Nullable<int> _CreateContactId;

        /// <summary>
        /// Omitted from the INSERT because it is IsDbGenerated, then refreshed from the database by
        /// AutoSync.OnInsert.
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

        /// <summary>
        /// Nullable, as is ObjectId, so a template may be stored without either id; nothing here
        /// requires the two to be set together.
        /// </summary>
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
        /// A required TINYINT, so a new object inserts 0 here unless it is set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="api_push_template_type_id", Storage="_ApiPushTemplateTypeId", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte ApiPushTemplateTypeId
        {
            get
            {
                return this._ApiPushTemplateTypeId;
            }
            set
            {
                if ((this._ApiPushTemplateTypeId != value))
                {
                    this._ApiPushTemplateTypeId = value;
                }
            }
        }

        /// <summary>
        /// NVARCHAR stores Unicode, unlike the VARCHAR names of the alert tables; the setter checks
        /// neither the length of 255 nor the non-null rule.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", Storage="_Name", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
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
        /// NVARCHAR(MAX) has no fixed length cap, and the column is non-null; the string comparison
        /// in the setter is by value, so assigning an equal string skips the write.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="format_data", Storage="_FormatData", DbType="NVARCHAR(MAX)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string FormatData
        {
            get
            {
                return this._FormatData;
            }
            set
            {
                if ((this._FormatData != value))
                {
                    this._FormatData = value;
                }
            }
        }

        /// <summary>
        /// A required TINYINT beside FormatData; the class neither reads FormatData nor checks it
        /// against this id.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="format_type_id", Storage="_FormatTypeId", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte FormatTypeId
        {
            get
            {
                return this._FormatTypeId;
            }
            set
            {
                if ((this._FormatTypeId != value))
                {
                    this._FormatTypeId = value;
                }
            }
        }

        /// <summary>
        /// Caller-set and required: the default DateTime, year 1, is below the 1753 start of SQL
        /// Server DATETIME, so an unset value cannot be stored; UpdateCheck.Never keeps it out of
        /// the concurrency check.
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
        /// Both contact ids are nullable and join the update concurrency check only when changed.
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
        /// Filled by the database and read back after insert; any value set beforehand is
        /// discarded.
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
        /// Unlike CreateDate, this is not filled by the database; it stays null unless the caller
        /// sets it.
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
