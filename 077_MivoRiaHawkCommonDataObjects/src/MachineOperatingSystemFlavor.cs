/*
 * Maps the machine_os_flavor lookup table for LINQ to SQL. Machine.OSTypeId joins to this class's
 * Id. The name can be resolved through NameStringKeyId to a StringKey. A separate os_type_id
 * column groups each flavor under a type, and the creation date comes from the database.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlTypes;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region Table Attribute

    [Table(Name = "machine_os_flavor")]

    #endregion

    public class MachineOperatingSystemFlavor : IDataObject
    {
        public long ChangeLogId
        {
            get { return this.Id; }
        }
        #region Generated Methods

        public MachineOperatingSystemFlavor()
        {
            _nameStringKeyRef = default(EntityRef<StringKey>);
        }
        #endregion


        private EntityRef<StringKey> _nameStringKeyRef;

        #region Column Attributes

        /// <summary>
        /// The caller supplies this value; nothing generates it, and it is the target of
        /// Machine.OSTypeId.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public byte Id { get; set; }

        #region Column Attributes

        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public string Name { get; set; }

        #region Column Attributes

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int? NameStringKeyId { get; set; }

        #region Associations

        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]

        #endregion

        public StringKey NameStringKey
        {
            get
            {
                return this._nameStringKeyRef.Entity;
            }
            set
            {
                this._nameStringKeyRef.Entity = value;
            }
        }

        #region Column Attributes

        /// <summary>
        /// The column is TINYINT (0 to 255), but the property is an int, so any value written here
        /// has to stay within that range.
        /// </summary>
        [Column(Name = "os_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        #endregion

        public int OperatingSystemTypeId { get; set; }

        #region Column Attributes

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime CreateDate { get; set; }

    }
}
