namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	/// <summary>
	/// A Smartboard Component (AKA SmartboardWidget or Widget)
	/// </summary>
	[Table(Name = "smartboard_component")]
	public class SmartboardComponent : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the ContactId.
		/// </summary>
		[Column(Name = "contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ContactId { get; set; }

		/// <summary>
		/// Gets or sets the SmartboardId.
		/// </summary>
		[Column(Name = "smartboard_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? SmartboardId { get; set; }

		/// <summary>
		/// Gets or sets the ComponentId.
		/// </summary>
		[Column(Name = "component_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int ComponentId { get; set; }

		/// <summary>
		/// Gets or sets the XPosition.
		/// </summary>
		[Column(Name = "x_position", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short XPosition { get; set; }

		/// <summary>
		/// Gets or sets the YPosition.
		/// </summary>
		[Column(Name = "y_position", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short YPosition { get; set; }

		/// <summary>
		/// Gets or sets the Height.
		/// </summary>
		[Column(Name = "height", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short Height { get; set; }

		/// <summary>
		/// Gets or sets the Width.
		/// </summary>
		[Column(Name = "width", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public short Width { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the ChangeContactId.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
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
		/// Gets the ChangeLogId.
		/// </summary>
		public long ChangeLogId
		{
			// The change log key widens the int Id to long; Id is filled in by the database on
			// insert, so this is 0 before then.
			get
			{
				// All components that are not yet saved share the value 0 here, so the key only
				// tells rows apart after the insert.
				return Id;
			}
		}
	}
}
