using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A data-structure which maps a relation between authentication to an agent
	/// </summary>
	[Table(Name="associated_authentication")]
	public class AssociatedAuthentication : IDataObject, ICreateDate
	{
		/// <summary>
		/// Gets the audit log ID
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The audit log ID mirrors the generated key, so it is valid only after insert.
				return Id;
			}
		}

		#region Identifier
		/// <summary>
		/// The indetifier of the row. Mapped to the <c>id</c> column in the database.
		/// </summary>
		[Column (Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id {
			get;
			set;
		}
		#endregion

		#region Identifiers
		/// <summary>
		/// The identifier of the type of object this mapping is for. Mapped to the <c>object_type_id</c> column in the database.
		/// </summary>
		[Column (Name = "object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// The identifier of the agent this mapping is for. The agent's type depends on the value of the <see cref="ObjectTypeId"/> property. Mapped to the <c>object_id</c> column in the database.
		/// </summary>
		[Column (Name = "object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId
		{
			// Interpret this together with ObjectTypeId. The pair identifies the agent.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the authentication being mapped to the agent. Mapped to the <c>authentication_id</c> column in the database.
		/// </summary>
		[Column (Name = "authentication_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int AuthenticationId
		{
			// The link row is unique only by Id. Nothing in this class prevents duplicate
			// object/authentication pairs.
			get;
			set;
		}
		#endregion

		#region ICreateDate
		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}
		#endregion

		#region CreateContactId
		/// <summary>
		/// The identifier of the Contact which created the configuration. Mapped to the <c>create_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		#endregion
	}
}
