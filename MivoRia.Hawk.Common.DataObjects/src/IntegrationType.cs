/*
 * Maps integration_type rows, each of which may be tied to a StringKey through NameStringKeyId. Id
 * is not database-generated, so an insert must supply a byte Id from 0 to 255, and only CreateDate
 * is filled in by the database and synced back.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to its table by the Table attribute.
    /// </summary>
    [Table(Name = "integration_type")]
    public class IntegrationType : IDataObject
    {
        #region IDataObject

        public long ChangeLogId { get { return Id; } }

        #endregion

        #region Entity Columns

        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// Storage names this field by string, so renaming it breaks the association, and a new
        /// instance starts with an empty reference whose Entity is null.
        /// </summary>
        private EntityRef<StringKey> _nameStringKeyRef = new EntityRef<StringKey>();
        /// <summary>
        /// With no OtherKey given, NameStringKeyId is matched against the primary key of StringKey.
        /// </summary>
        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            get { return _nameStringKeyRef.Entity; }
            set { _nameStringKeyRef.Entity = value; }
        }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        #endregion
    }
}
