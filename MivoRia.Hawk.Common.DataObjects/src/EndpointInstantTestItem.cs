/*
 * Maps an endpoint_instant_test_item row for LINQ to SQL, linking an instant test to one targeted
 * object given by a type id and an object id, together with a status and audit columns. The
 * database generates Id on insert, and LINQ to SQL reads it back. CreateDate and ChangeDate are
 * plain columns that the caller fills.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "endpoint_instant_test_item")]
    public class EndpointInstantTestItem : ICreateDate
    {
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "instant_test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long InstantTestId { get; set; }

        [Column(Name = "targeted_object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TargetedObjectTypeId { get; set; }

        [Column(Name = "targeted_object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long TargetedObjectId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        #region change and create dates & ids
        /// <summary>
        /// Unlike Id, CreateDate is not generated by the database, so it must be set before insert;
        /// an unset DateTime falls below the range of SQL Server's DATETIME.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        #endregion change and create dates & ids
    }
}
