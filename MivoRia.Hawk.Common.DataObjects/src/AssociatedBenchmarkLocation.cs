using System;
using System.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A glimpse site's associated benchmark location
	/// </summary>
	[Table(Name="associated_benchmark_location")]
	public class AssociatedBenchmarkLocation : IDataObject
	{
		/// <summary>
		/// Gets the audit log ID
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The row ID doubles as the audit log ID. It stays 0 until the insert syncs back
				// the generated key.
				return Id;
			}
		}

		#region Identifier
		/// <summary>
		/// The indetifier of the row. Mapped to the <c>id</c> column in the database.
		/// </summary>
		[Column (Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public long Id {
			// IsDbGenerated with AutoSync.OnInsert means any value set before insert is ignored,
			// and the generated key is read back once the insert completes.
			get;
			set;
		}
		#endregion

		#region Benchmark Association
		/// <summary>
		/// The identifier of the glimpse site whose benchmark item associated with the node. Mapped to the <c>glimpse_site_id</c> column in the database.
		/// </summary>
		[Column(Name = "glimpse_site_id", DbType = "INT", CanBeNull= false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int GlimpseSiteId
		{
			get;
			set;
		}

		/// <summary>
		/// The identifier of the type of object assigned to benchmark, Mapped to the <c>object_type_id</c> column in the database.
		/// </summary>
		[Column (Name = "object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// The identifier of the agent which will be part of the benchmark. The agent's type depends on the value of the <see cref="ObjectTypeId"/> property. Mapped to the <c>object_id</c> column in the database.
		/// </summary>
		[Column (Name = "object_id ", DbType="BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId
		{
			// This pairs with ObjectTypeId. The same numeric ID can refer to different agents
			// under different type IDs.
			get;
			set;
		}

		/// <summary>
		/// Sets the percertage at which this agent should contribute to applicable benchmark's data. This is only applicable if more than a single agent has been associated and the agent is not excluded. Mapped to the <c>weight</c> column in the database.
		/// </summary>
		[Column (Name = "weight", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? Weight {
			// Null means no weight is set. The shown code places no bound on the value, even
			// though it is described as a percentage.
			get;
			set;
		}

		/// <summary>
		/// Sets whether this agent should detracted from benchmark or not. Mapped to the <c>is_exclude</c> column in the database.
		/// </summary>
		[Column (Name = "is_exclude", DbType="BIT", UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsExclude {
			// A non-nullable bool defaults to false, so an agent is included unless this is set
			// explicitly.
			get;
			set;
		}
		#endregion

		#region Creation & Change
		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate {
			// The database fills this on insert. It is excluded from concurrency checks, so a
			// local value never causes a conflict.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the Contact which created the configuration. Mapped to the <c>create_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId {
			get;
			set;
		}

		/// <summary>
		/// The date of the last change made to the row. Mapped to the <c>change_date</c> column in the database.
		/// </summary>
		[Column (Name = "change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate {
			// Not database-generated, so the caller must set it on every insert and change.
			// Leaving it at default(DateTime) falls below the SQL DATETIME range and fails the
			// write.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the account contact which was used in the last change to the row. Mapped to the <c>change_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "change_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId {
			get;
			set;
		}
		#endregion
	}
}
