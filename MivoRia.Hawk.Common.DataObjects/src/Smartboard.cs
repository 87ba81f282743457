/*
 * Maps a smartboard row for LINQ to SQL and exposes two child collections, favorite entries and
 * components. Each collection is joined on its SmartboardId matching this Id. The database
 * supplies the id and create date on insert, while the caller supplies the change fields. The
 * constructor creates both collections, and their setters copy items into those instances instead
 * of replacing them, so the same sets stay in place for the object's lifetime.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	//Table: smartboard
	[global::System.Data.Linq.Mapping.Table(Name="smartboard")]
	public class Smartboard : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// The collections must exist before LINQ to SQL loads children or the caller adds them,
		/// because the getters return the fields directly and the setters call Assign on them.
		/// </summary>
		public Smartboard()
		{
			this._favoriteSmartboard = new EntitySet<FavoriteSmartboard>();
			this._smartboardComponent = new EntitySet<SmartboardComponent>();
		}
		/// <summary>
		/// Widens the int key to long; before insert it reads 0, because Id is filled only when the
		/// database generates it.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
 		[global::System.Data.Linq.Mapping.Column(Name="id", IsPrimaryKey=true, IsDbGenerated=true, DbType="INT", AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged)]
		public string Name { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="client_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> ClientId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="division_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> DivisionId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="contact_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> ContactId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="smartboard_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=false, IsDbGenerated=false)]
		public byte SmartboardTypeId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="smartboard_folder_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> SmartboardFolderId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="page_level_settings", DbType="NVARCHAR(MAX)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string PageLevelSettings { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="token_payload", DbType="NVARCHAR(MAX)", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull=true, IsDbGenerated=false)]
		public string TokenPayload { get; set; }
 		/// <summary>
 		/// This column is neither database-generated nor nullable, so the caller has to set it
 		/// before submitting; a value left at DateTime.MinValue falls below the range that SQL
 		/// Server DATETIME accepts.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="change_date", DbType="DATETIME", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull=false, IsDbGenerated=false)]
		public System.DateTime ChangeDate { get; set; }
 		/// <summary>
 		/// Never leaves the change columns out of the WHERE clause that LINQ to SQL builds for its
 		/// optimistic concurrency check.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Column(Name="change_contact_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull=true, IsDbGenerated=false)]
		public global::System.Nullable<int> ChangeContactId { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", AutoSync=global::System.Data.Linq.Mapping.AutoSync.OnInsert, IsDbGenerated=true, CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime CreateDate { get; set; }
 		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public global::System.Nullable<int> CreateContactId { get; set; }

		private EntitySet<FavoriteSmartboard> _favoriteSmartboard;
 		[global::System.Data.Linq.Mapping.Association(OtherKey="SmartboardId", Storage="_favoriteSmartboard", ThisKey="Id")]
		public EntitySet<FavoriteSmartboard> FavoriteSmartboards
		{
			get
			{
				return this._favoriteSmartboard;
			}
			set
			{
				// Assign clears the existing set and adds the given items, so the field keeps
				// pointing at the set built in the constructor.
				this._favoriteSmartboard.Assign(value);
			}
		}

		private EntitySet<SmartboardComponent> _smartboardComponent;
 		/// <summary>
 		/// Same pattern as FavoriteSmartboards: the component rows whose SmartboardId equals this
 		/// Id.
 		/// </summary>
 		[global::System.Data.Linq.Mapping.Association(OtherKey="SmartboardId", Storage="_smartboardComponent", ThisKey="Id")]
		public EntitySet<SmartboardComponent> SmartboardComponent
		{
			get
			{
				return this._smartboardComponent;
			}
			set
			{
				this._smartboardComponent.Assign(value);
			}
		}
	}
}
