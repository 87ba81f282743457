using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A data-structure which maps an agent to be part of a Glimpse site's associated benchmark item
	/// </summary>
	[Table(Name="associated_glimpse_site_benchmark_item")]
	public class AssociatedGlimpseSiteBenchmarkItem : IDataObject
	{
		/// <summary>
		/// Gets the audit log ID
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The audit log ID is the row key, which is 0 until the insert completes.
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

		/// <summary>
		/// The identifier of the glimpse site's associated benchmark. Mapped to the <c>associated_glimpse_site_benchmark_id</c> column in the database.
		/// </summary>
		[Column (Name = "associated_glimpse_site_benchmark_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int AssociatedGlimpseSiteBenchmarkId
		{
			// The parent AssociatedGlimpseSiteBenchmark row's Id. Each item row ties one typed
			// agent to that parent.
			get;
			set;
		}
		
		/// <summary>
		/// The identifier of the type of object being assigned to the associated benchmark for benchmarking. Mapped to the <c>object_type_id</c> column in the database.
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
		[Column (Name = "object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId
		{
			// The agent is identified by the pair ObjectTypeId + ObjectId.
			get;
			set;
		}
	}
}
