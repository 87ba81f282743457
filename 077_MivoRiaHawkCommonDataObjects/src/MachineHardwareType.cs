/*
 * Maps the machine_hardware_type lookup table for LINQ to SQL. Its Id is the key that
 * Machine.HardwareTypeId joins to. The display name can be reached in two ways through
 * NameStringKeyId: as a single StringKey object, or as the set of LanguageString rows that share
 * that key. The creation date is filled in by the database.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlTypes;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region Table Attribute

    [Table(Name = "machine_hardware_type")]

    #endregion

    public class MachineHardwareType : IDataObject
    {
        public long ChangeLogId
        {
            get { return this.Id; }
        }
        #region Generated Methods

        public MachineHardwareType()
        {
            _nameStringKeyRef = default(EntityRef<StringKey>);
            _nameLanguageStrings = new EntitySet<LanguageString>();
        }
        #endregion


        private EntityRef<StringKey> _nameStringKeyRef;
        private EntitySet<LanguageString> _nameLanguageStrings;

        #region Column Attributes

        /// <summary>
        /// Not database-generated, so the caller chooses this value (0 to 255) before insert, and
        /// it must be unique.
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

        #region Associations

        /// <summary>
        /// Matches every LanguageString whose StringKeyId equals this row's NameStringKeyId, so one
        /// key can yield several strings.
        /// </summary>
        [Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]

        #endregion

        public EntitySet<LanguageString> NameLanguageString
        {
            get { return this._nameLanguageStrings; }
            // Copies the given items into the existing set instead of replacing the tracked
            // instance.
            set { this._nameLanguageStrings.Assign(value); }
        }

        #region Column Attributes

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]

        #endregion

        public DateTime CreateDate { get; set; }

    }
}
