/*
 * Maps wpt_device_resolution_type rows for LINQ to SQL, each a name with a width and height. The
 * database supplies Id and CreateDate, and AutoSync copies both into the object once the insert is
 * submitted.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	using System;

	[Table(Name = "wpt_device_resolution_type")]
	public class WptDeviceResolutionType : IDataObject, ICreateDate
	{
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }

		/// <summary>
		/// Width and Height are SMALLINT columns read as Int16, so each is limited to 32767.
		/// </summary>
		[Column(Name = "width", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16 Width { get; set; }

		[Column(Name = "height", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16 Height { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}
