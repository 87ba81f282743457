/*
 * Maps one row of the division_host table through LINQ to SQL attributes, pairing a division id
 * with a host name of up to 64 characters, plus audit columns for change and creation. The
 * database generates both the key and the creation date, and LINQ to SQL reads them back after an
 * insert.
 */
namespace MivoRia.Hawk.Common.DataObjects {
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;
    using Mindbox.Data.Linq;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;


    [global::System.Data.Linq.Mapping.TableAttribute(Name="division_host")]
    public class DivisionHost : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public DivisionHost()
        {        
        }

        /// <summary>
        /// Returns the integer key widened to long, so it reads 0 until an insert syncs back the
        /// generated Id.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, DbType="INT", IsPrimaryKey=true, IsDbGenerated=true)]
        public int Id
        {
            get;set;
        }

        /// <summary>
        /// With WhenChanged, this column joins the optimistic concurrency check on update only when
        /// its value was modified.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int DivisionId
        {
            get;set;
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="host", DbType="NVARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Host
        {
            get;set;
        }

        /// <summary>
        /// UpdateCheck.Never keeps the change date out of conflict detection, so a concurrent
        /// change to it alone never raises a conflict.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime ChangeDate
        {
            get;set;
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> ChangeContactId
        {
            get;set;
        }

        /// <summary>
        /// Because the column is database-generated, a value assigned here before an insert is
        /// replaced by the stored one.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get;set;
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> CreateContactId
        {
            get;set;
        }

  
    }
}
