namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	/// <summary>
	/// Represents Smartboard
	/// </summary>
	[Table(Name = "smartboard")]
	public class Smartboard : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// Backing field for FavoriteSmartboards; the association reaches it by name through
		/// Storage, so the field name must match that string.
		/// </summary>
		private EntitySet<FavoriteSmartboard> _favoriteSmartboard;
		/// <summary>
		/// Backing field for the SmartboardComponent association, matched to its components on
		/// SmartboardId; it is named in Storage just like the field above.
		/// </summary>
		private EntitySet<SmartboardComponent> _smartboardComponent;

		/// <summary>
		/// Gets the ChangeLogId.
		/// </summary>
		public long ChangeLogId
		{
			// The change log key is Id widened to long; it reads 0 until the database generated Id
			// is synced back after insert.
			get
			{
				// Because a new board has Id 0, no change log entry can point to a saved row
				// before SubmitChanges.
				return Id;
			}
		}

		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the ClientId.
		/// </summary>
		[Column(Name = "client_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ClientId { get; set; }

		/// <summary>
		/// Gets or sets the DivisionId.
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? DivisionId { get; set; }

		/// <summary>
		/// Gets or sets the ContactId.
		/// </summary>
		[Column(Name = "contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ContactId { get; set; }

		/// <summary>
		/// Gets or sets the SmartboardTypeId.
		/// </summary>
		[Column(Name = "smartboard_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte SmartboardTypeId { get; set; }

		/// <summary>
		/// Gets or sets the SmartboardFolderId.
		/// </summary>
		[Column(Name = "smartboard_folder_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? SmartboardFolderId { get; set; }

		/// <summary>
		/// Gets or sets the PageLevelSettings.
		/// </summary>
		[Column(Name = "page_level_settings", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public string PageLevelSettings { get; set; }

		/// <summary>
		/// Gets or sets the TokenPayload.
		/// </summary>
		[Column(Name = "token_payload", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public string TokenPayload { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the ChangeContactId.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the CreateContactId.
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// Gets or sets the FavoriteSmartboards.
		/// </summary>
		[Association(Storage = "_favoriteSmartboard", ThisKey = "Id", OtherKey = "SmartboardId")]
		public EntitySet<FavoriteSmartboard> FavoriteSmartboards
		{
			// Returns the tracked set itself, so changes to it are seen when changes are
			// submitted.
			get { return this._favoriteSmartboard; }
			// Assign loads the given favorites into the existing set and keeps its tracking, so
			// the field never becomes null through this setter.
			set { this._favoriteSmartboard.Assign(value); }
		}

		/// <summary>
		/// Gets or sets the SmartboardComponent.
		/// </summary>
		[Association(Storage = "_smartboardComponent", ThisKey = "Id", OtherKey = "SmartboardId")]
		public EntitySet<SmartboardComponent> SmartboardComponent
		{
			// Returns the live set of components whose SmartboardId equals this Id.
			get { return this._smartboardComponent; }
			// Assign copies the given components into the existing set, so the set object this
			// board owns does not change.
			set { this._smartboardComponent.Assign(value); }
		}

		/// <summary>
		/// Creates a Smartboard Object
		/// </summary>
		public Smartboard()
		{
			// Both sets are made in the constructor so the getters never return null, even for a
			// board that has not been saved.
			this._favoriteSmartboard = new EntitySet<FavoriteSmartboard>();
			// The component set must exist before the first Assign call, which adds into this
			// instance.
			this._smartboardComponent = new EntitySet<SmartboardComponent>();
		}
	}
}
