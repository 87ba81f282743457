/*
 * Maps wpt_connection_type rows for LINQ to SQL. Each is a named row holding integer upload and
 * download speeds and a round-trip time. The database assigns the id and the creation date, and
 * both are read back after insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	using System;

	[Table(Name = "wpt_connection_type")]
	public class WptConnectionType : IDataObject, ICreateDate
	{
		public long ChangeLogId { get { return Id; } }

		[Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }

		/// <summary>
		/// The property names differ from the columns: UploadSpeed maps to speed_up and
		/// DownloadSpeed to speed_down.
		/// </summary>
		[Column(Name = "speed_up", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 UploadSpeed { get; set; }

		[Column(Name = "speed_down", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 DownloadSpeed { get; set; }

		/// <summary>
		/// Int16, so round-trip values stay within -32768 to 32767.
		/// </summary>
		[Column(Name = "round_trip_time", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16 RoundTripTime { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}
