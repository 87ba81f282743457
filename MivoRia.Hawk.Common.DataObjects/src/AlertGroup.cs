using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A alert group tells how a group of tests have to be bundled for a Hawk notification.
	/// Every alert group may have a division restriction. An item of a restricted group may only be tied to a notification of the same division where the users are member of.
	/// </summary>
	[Table(Name = "alert_group")]
	public class AlertGroup : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// These EntityRef and EntitySet fields are the Storage named by the Association attributes
		/// below. LINQ to SQL writes and loads them directly, so renaming a field without updating
		/// its attribute breaks the mapping.
		/// </summary>
		private EntityRef<NotificationGroup> _notificationGroupRef;
		private EntityRef<PushApiEndpoint> _endpointRef;
		private EntitySet<AlertGroupItem> _alertGroupItems;

		/// <summary>
		/// EntityRef is a struct, so the two default assignments only restate the zero state. The
		/// EntitySet must be created here, because LINQ to SQL fills and tracks it in place.
		/// </summary>
		public AlertGroup()
		{
			_notificationGroupRef = default(EntityRef<NotificationGroup>);
			_endpointRef = default(EntityRef<PushApiEndpoint>);
			_alertGroupItems = new EntitySet<AlertGroupItem>();
		}
		#region Columns

		/// <summary>
		/// Group communications primary key
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// This is the one-to-many link from Id to AlertGroupItem.AlertGroupId. The setter copies
		/// the given items into the existing tracked set through Assign rather than swapping the
		/// instance, so change tracking keeps the same collection.
		/// </summary>
		[Association(Storage = "_alertGroupItems", ThisKey = "Id", OtherKey = "AlertGroupId")]
		public EntitySet<AlertGroupItem> AlertGroupItem
		{
			get => _alertGroupItems;
			set => this._alertGroupItems.Assign(value);
		}


		#region IChangeLogId Member

		/// <summary>
		/// This equals Id. It is zero until the row has been inserted.
		/// </summary>
		public long ChangeLogId => Id;

		#endregion IChangeLogId Members

		/// <summary>
		/// Group communications -- division id
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DivisionId { get; set; }

		/// <summary>
		/// Group communications name
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// Group communications notification group id
		/// </summary>
		[Column(Name = "notification_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NotificationGroupId { get; set; }

		/// <summary>
		/// Relationship between the notification group and group communication
		/// </summary>
		[Association(Storage = "_notificationGroupRef", ThisKey = "NotificationGroupId")]
		public NotificationGroup NotificationGroup
		{
			// These association setters change only the loaded entity. NotificationGroupId and
			// EndpointId are separate columns, so code that sets one side should keep the id and
			// the reference in agreement.
			get => _notificationGroupRef.Entity;
			set => _notificationGroupRef.Entity = value;
		}

		/// <summary>
		/// Group communications endpoint pointer
		/// </summary>
		[Column(Name = "endpoint_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? EndpointId { get; set; }

		/// <summary>
		/// Relationship between the endpoint group and group communication
		/// </summary>
		[Association(Storage = "_endpointRef", ThisKey = "EndpointId")]
		public PushApiEndpoint Endpoint
		{
			// Endpoint is nullable through EndpointId, just as NotificationGroup is through
			// NotificationGroupId, so a group may have neither, one or both targets. When an id is
			// null, reading this property gives null.
			get => _endpointRef.Entity;
			set => _endpointRef.Entity = value;
		}

		#endregion

		#region Implicit interface members

		#region ICreateDate

		/// <summary>
		/// Record creation date
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Contains contact id of the agent creating this record
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion ICreateDate

		#region IChangeDate

		/// <summary>
		/// Record revision date
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Contains contact id of the record change modifying agent
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		#endregion IChangeDate

		#endregion Implicit interface members

	}
}
