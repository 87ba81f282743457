/*
 * Maps a row of change_log, recording one change of some type to an object given by ObjectTypeId
 * and ObjectId. The change text is held in ChangeData, with a FormatVersion for reading it. Here
 * Id is a BIGINT and ChangeDate is generated by the database, and both are read back after insert.
 * The contact who made the change is reachable as a Contact through an association on
 * ChangeContactId, and ContactObject exposes that same entity through IContactObject.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "change_log")]
    public class ChangeLog : IDataObject, IChangeLog
    {
        /// <summary>
        /// Id is already Int64, so no widening is needed here, unlike the Int32-keyed tables.
        /// </summary>
        public Int64 ChangeLogId { get { return this.Id; } }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int64 Id { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ChangeTypeId { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        /// <summary>
        /// Follows ChangeContactId to the Contact primary key. When the id is null there is no
        /// contact, and the property returns null.
        /// </summary>
        [Association(Storage = "_changeContactRef", ThisKey = "ChangeContactId")]
        public Contact ChangeContact
        {
            get { return _changeContactRef.Entity; }
            set { _changeContactRef.Entity = value; }
        }

        private EntityRef<Contact> _changeContactRef;

        public IContactObject ContactObject
        {
            get
            {
                return ChangeContact;
            }
            set
            {
            }
        }

        public Int32 ChangeContactSourceId
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId { get; set; }

        [Column(Name = "format_version", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 FormatVersion { get; set; }

        /// <summary>
        /// NVARCHAR(MAX) removes the length limit, and the column may be null.
        /// </summary>
        [Column(Name = "change_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String ChangeData { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DivisionId { get; set; }

        public ChangeLog()
        {
            _changeContactRef = default(EntityRef<Contact>);
        }
    }
}
