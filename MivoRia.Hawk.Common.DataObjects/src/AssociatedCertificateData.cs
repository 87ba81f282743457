using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A data-structure which maps a relation between certificate data to an agent
	/// </summary>
	[Table(Name="associated_certificate_data")]
	public class AssociatedCertificateData : IDataObject, ICreateDate
	{
		/// <summary>
		/// Gets the audit log ID
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The audit log ID is the int key widened to long. It is 0 before insert.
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
		[Column (Name = "object_id", DbType="BIGINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? ObjectId
		{
			// Nullable, unlike the ObjectId in the other association types, so a mapping may exist
			// with only a type and a division.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the global division in which the mapped agent is defined in. Mapped to the <c>division_id</c> column in the database.
		/// </summary>
		[Column (Name = "division_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DivisionId
		{
			get;
			set;
		}

		/// <summary>
		/// The identifier of the certificate data being mapped to the agent. Mapped to the <c>certificate_data_id</c> column in the database.
		/// </summary>
		[Column (Name = "certificate_data_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int CertificateDataId
		{
			// Any change to this value is checked against the stored value on update, because it
			// uses WhenChanged.
			get;
			set;
		}
		#endregion

		#region ICreateDate
		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			// Populated by the database on insert and read back by AutoSync. Values assigned
			// before insert are not written.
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
