/*
 * Maps a row of apdex_frustration_ratio for LINQ to SQL: a single REAL ratio with a status, an
 * optional object type id and object id pair, and the dates and contact ids of creation and last
 * change. Only the key comes back from the database; both dates must be set by the caller. Unlike
 * the threshold class beside it, it implements no interfaces and has no ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [global::System.Data.Linq.Mapping.TableAttribute(Name="apdex_frustration_ratio")]
    public class ApdexFrustrationRatio
    {
        /// <summary>
        /// Field order has no effect on mapping; each column is bound through the Storage name in
        /// its ColumnAttribute.
        /// </summary>
        private int _Id;
        private System.Nullable<byte> _ObjectTypeId;
        private System.Nullable<long> _ObjectId;
        private byte _StatusTypeId;
        private float _FrustrationRatio;
        private System.DateTime _ChangeDate;
        private System.Nullable<int> _ChangeContactId;
        private System.DateTime _CreateDate;
        private System.Nullable<int> _CreateContactId;

        /// <summary>
        /// IsDbGenerated makes the database assign the key, so it is omitted from the INSERT and
        /// read back through AutoSync.OnInsert; Id is 0 on a new object until it is submitted.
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
        /// Nullable, like ObjectId; a row may carry neither, one or both, as nothing here ties the
        /// two together.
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
        /// A non-null REAL mapped to float; no range is enforced here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="frustration_ratio", Storage="_FrustrationRatio", DbType="REAL", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public float FrustrationRatio
        {
            get
            {
                return this._FrustrationRatio;
            }
            set
            {
                // Float inequality means NaN never equals itself, so assigning NaN always passes
                // this guard, while 0.5f to 0.5f skips the write.
                if ((this._FrustrationRatio != value))
                {
                    this._FrustrationRatio = value;
                }
            }
        }

        /// <summary>
        /// Not generated by the database and excluded from the update concurrency check, so the
        /// caller must set it before insert; the default DateTime, year 1, is below the 1753 floor
        /// of SQL Server DATETIME.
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
        /// The only CreateDate here with neither IsDbGenerated nor AutoSync, so the value set on
        /// the object is what gets inserted, and no stored value is read back.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", Storage="_CreateDate", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
        /// Unlike the two dates, both contact ids take part in the update check when they change.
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
