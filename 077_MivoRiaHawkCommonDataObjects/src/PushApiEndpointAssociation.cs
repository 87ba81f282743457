/*
 * Maps one row of push_api_endpoint_association through LINQ to SQL, linking an object, given by a
 * type id and an object id, to a push API endpoint. The endpoint's key is stored in
 * PushApiEndpointId, and the loaded endpoint sits in an EntityRef that the mapper fills through
 * the association's Storage field.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="push_api_endpoint_association")]
	public class PushApiEndpointAssociation : ICreateDate
    {
	    private EntityRef<PushApiEndpoint> _pushApiEndpointRef;
        /// <summary>
        /// Generated by the database. AutoSync.OnInsert reads the new value back after insert, so a
        /// new object has Id 0 until SubmitChanges.
        /// </summary>
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }
        [Column(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte ObjectTypeId
        {
            get;
            set;
        }
        [Column(Name="object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public long ObjectId
        {
            get;
            set;
        }
        [Column(Name="push_api_endpoint_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int PushApiEndpointId
        {
            get;
            set;
        }
        /// <summary>
        /// The setter replaces only the referenced entity and leaves PushApiEndpointId as it was.
        /// </summary>
        [Association(Storage="_pushApiEndpointRef", ThisKey="PushApiEndpointId", IsForeignKey=true)]
        public PushApiEndpoint PushApiEndpoint
        {
	       get { return _pushApiEndpointRef.Entity; }
	       set 
	       { 
	          _pushApiEndpointRef.Entity = value; 
	       }
        }
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get;
            set;
        }
        [Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public int? CreateContactId
        {
            get;
            set;
        }
        public PushApiEndpointAssociation()
        {
	        // An empty EntityRef returns null from Entity until the mapper attaches a loader or
	        // the setter assigns an endpoint.
	        _pushApiEndpointRef = default(EntityRef<PushApiEndpoint>);
        }
    }
}
