using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Associated Alert Group
    /// </summary>
    [Table(Name = "associated_alert_group")]
    public class AssociatedAlertGroup : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The change log id is the row id widened to long.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Id.
        /// </summary>
        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Alert Group Id.
        /// </summary>
        [Column(Name = "alert_group_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertGroupId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Object Type Id.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Object Id.
        /// </summary>
        [Column(Name = "object_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Monitor Type Bit Flags.
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MonitorTypeBitFlags { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Change Date.
        /// </summary>
        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Change Contact Id.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Create Date.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Alert Group Create Contact Id.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
