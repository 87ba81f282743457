/*
 * Maps rows of associated_endpoint_scheduled_targeting for LINQ to SQL, linking an associated
 * object (a type plus an id) to a targeted object id. The database assigns Id on insert, and only
 * the creation fields record history, with no change date.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq.Mapping;

    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    using System;
    using System.Data.Linq;
 

    [Table(Name = "associated_endpoint_scheduled_targeting")]
    public class AssociatedEndpointScheduledTargeting : ICreateDate
    {
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

        [Column(Name = "associated_object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte AssociatedObjectTypeId { get; set; }

		[Column(Name = "associated_object_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 AssociatedObjectId { get; set; }

		/// <summary>
		/// This BIGINT column is read as Int64, wider than the INT AssociatedObjectId, so target
		/// ids above 2147483647 fit.
		/// </summary>
		[Column(Name = "targeted_object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int64 TargetedObjectId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? CreateContactId { get; set; }
    }
}
