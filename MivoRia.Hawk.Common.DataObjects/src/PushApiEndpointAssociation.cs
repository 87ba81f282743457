/*
 * Maps one row of push_api_endpoint_association, linking an object given by type and id to a
 * PushApiEndpoint through push_api_endpoint_id. It implements ICreateDate but not IDataObject, so
 * it has no ChangeLogId and no change date. Id and CreateDate are generated by the database and
 * read back on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "push_api_endpoint_association")]
    public class PushApiEndpointAssociation : ICreateDate
    {
        private EntityRef<PushApiEndpoint> _pushApiEndpointRef;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        [Column(Name = "push_api_endpoint_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int PushApiEndpointId { get; set; }

        /// <summary>
        /// IsForeignKey marks this side as the one holding the key. The setter replaces only the
        /// held entity and does not write PushApiEndpointId.
        /// </summary>
        [Association(ThisKey = "PushApiEndpointId", Storage = "_pushApiEndpointRef", IsForeignKey = true)]
        public PushApiEndpoint PushApiEndpoint
        {
            get { return _pushApiEndpointRef.Entity; }
            set { _pushApiEndpointRef.Entity = value; }
        }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
