using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Represents a row entry in the glimpse_provider table
    /// <para>Has the properties : </para> 
    /// <para>Id - <see cref="Int32"/> </para> 
    /// <para>Name - <see cref="String"/> </para> 
    /// <para>ChangeDate - <see cref="DateTime"/> </para> 
    /// <para>ChangeContactId - <see cref="Nullable{Int32}"/> </para> 
    /// <para>CreateDate - <see cref="DateTime"/> </para> 
    /// <para>CreateContactId - <see cref="Nullable{Int32}"/> </para> 
    /// </summary>
    [Table(Name = "glimpse_provider")]
    public class GlimpseProvider : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The only generated column from a database normal form
        /// <br/> SQL DBType is INT
        /// <br/> Primary key
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// <br/> SQL DBType is NVARCHAR(255)
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is INT
        /// <br/> Can be null.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is INT
        /// <br/> Can be null.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        #region IChangeAndCreateDate

        /// <summary>
        /// Gets the ChangeLogId property.
        /// </summary>
        /// <value>
        /// The change log id.
        /// </value>
        public long ChangeLogId
        {
            // The int primary key is widened to long, so every id maps to the same change log id
            // without loss. Before the row is inserted and synced back, Id is still zero, so the
            // change log id is zero too. It is read only, and there is no separate change log
            // column, so renaming or retyping Id changes this value with it. Create and change
            // contact ids stay nullable and are never compared on update, so concurrency checks
            // ignore them.
            get { return Id; }
        }

        #endregion

    }

}
