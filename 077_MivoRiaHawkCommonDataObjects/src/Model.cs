/*
 * Maps the model table for LINQ to SQL, with a database-generated smallint key, a required
 * specification text and change and create audit columns. ChangeLogId widens the short Id to long.
 * Unlike the other classes here, no association to another table is declared.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlTypes;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region Table Attribute

    [Table(Name = "model")]

    #endregion

    public class Model : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            get { return this.Id; }
        }
        #region Column Attributes

        /// <summary>
        /// Identity column: the inserted value is not used, and AutoSync copies the generated key
        /// back after SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "smallint", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]

        #endregion

        public short Id { get; set; }

        #region Column Attributes

        [Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string Name { get; set; }

        #region Column Attributes

        [Column(Name = "is_internal", DbType = "bit", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public bool IsInternal { get; set; }

        #region Column Attributes

        /// <summary>
        /// Limited to 8000 single-byte characters and must not be null, so a new Model needs
        /// Specification set before insert.
        /// </summary>
        [Column(Name = "specification", DbType = "varchar(8000)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string Specification { get; set; }

        #region Column Attributes

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime ChangeDate { get; set; }

        #region Column Attributes

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public int? ChangeContactId { get; set; }

        #region Column Attributes

        /// <summary>
        /// Not marked IsDbGenerated, so the property value is sent in the insert. AutoSync.OnInsert
        /// then reads the stored value back, and the value must lie within the DATETIME range.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime CreateDate { get; set; }

        #region Column Attributes

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public int? CreateContactId { get; set; }

    }
}
