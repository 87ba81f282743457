/*
 * Maps each row of associated_internet_service_override, pairing an override id with an internet
 * service id and a status. Id, CreateDate and ChangeDate are generated by the database and read
 * back on insert. StatusTypeId is the only column checked for conflicts, and only when it has
 * changed. ChangeLogId widens the short key to long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_internet_service_override")]
    public class AssociatedInternetServiceOverride : IDataObject, IChangeAndCreateDate
    {
        #region Public Properties
        /// <inheritdoc />
        public long ChangeLogId => Id;

        /// <summary>
        /// SMALLINT key, so generated ids fit in Int16, whose positive range ends at 32767.
        /// </summary>
        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int16 Id { get; set; }

        /// <summary>
        /// Both link ids use UpdateCheck.Never. Editing them is therefore never compared against
        /// the stored row during an update.
        /// </summary>
        [Column(Name = "internet_service_override_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public Int32 InternetServiceOverrideId { get; set; }

        [Column(Name = "internet_service_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public Int16 InternetServiceId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        /// <summary>
        /// Generated and read back only on insert. After an update, the object keeps whatever value
        /// it was given until the row is reloaded.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        #endregion
    }
}
