/*
 * Maps each row of associated_endpoint_scheduled_targeting, linking an associated object of a
 * given type to a targeted object id. Only Id is generated by the database and read back after
 * insert. The creation fields are written exactly as the object holds them.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_endpoint_scheduled_targeting")]
    public class AssociatedEndpointScheduledTargeting : ICreateDate
    {
        #region Public Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "associated_object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte AssociatedObjectTypeId { get; set; }

        [Column(Name = "associated_object_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 AssociatedObjectId { get; set; }
        
        [Column(Name = "targeted_object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 TargetedObjectId { get; set; }

        /// <summary>
        /// Not database generated, so the value on the object at insert time is the one stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Unlike CreateDate, it takes part in concurrency checks whenever its value has changed.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
