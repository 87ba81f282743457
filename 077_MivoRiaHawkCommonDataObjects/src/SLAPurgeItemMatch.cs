namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	/// <summary>
	/// An SlaPurgeItemMatch Entity
	/// </summary>
	[Table(Name = "sla_purge_item_match")]
	public class SLAPurgeItemMatch : IDataObject
	{
		/// <summary>
		/// EntityRef is a struct, so left unset it holds no entity and SlaPurgeItem reads null
		/// until it is assigned or loaded.
		/// </summary>
		private EntityRef<SLAPurgeItem> _slaPurgeItem;

		/// <summary>
		/// Gets the ChangeLogId.
		/// </summary>
		public long ChangeLogId
		{
			// Same widening of Id to long as on the parent item; it is 0 until the row is
			// inserted.
			get
			{
				return Id;
			}
		}


		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the SLAPurgeItemId.
		/// </summary>
		[Column(Name = "sla_purge_item_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int SLAPurgeItemId { get; set; }

		/// <summary>
		/// Gets or sets the ObjectTypeId.
		/// </summary>
		[Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ObjectId.
		/// </summary>
		[Column(Name = "object_id", DbType = "bigint", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public long ObjectId { get; set; }

		/// <summary>
		/// Gets or sets the SlaPurgeItem.
		/// </summary>
		[Association(Storage = "_slaPurgeItem", ThisKey = "SLAPurgeItemId")]
		public SLAPurgeItem SlaPurgeItem
		{
			// Gives the parent item whose key matches SLAPurgeItemId, or null when nothing is
			// loaded or assigned.
			get { return this._slaPurgeItem.Entity; }
			// Setting the entity here does not write SLAPurgeItemId itself; the stored key column
			// is what the row keeps.
			set { this._slaPurgeItem.Entity = value; }
		}
	}
}
