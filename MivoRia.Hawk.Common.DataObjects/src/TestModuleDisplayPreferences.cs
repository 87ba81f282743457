/*
 * Maps test_module_display_preferences rows for LINQ to SQL, pairing a test module object (a type
 * plus a BIGINT id) with another object (a type plus a BIGINT id). The database assigns Id and the
 * create date, and both are read back on insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	using System;

	[Table(Name = "test_module_display_preferences")]
	public class TestModuleDisplayPreferences : IDataObject
	{
		#region IDataObject Members

		/// <summary>
		/// Satisfies IDataObject but has no Column attribute, so LINQ to SQL does not map it; it
		/// returns Id as a long.
		/// </summary>
		public long ChangeLogId
		{
			get { return Id; }
		}

		#endregion

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

        [Column(Name = "test_module_object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
	    public Byte TestModuleObjectTypeId { get; set; }

        [Column(Name = "test_module_object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
	    public Int64 TestModuleObjectId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int64 ObjectId { get; set; }

        /// <summary>
        /// Unlike the creation columns, this one uses UpdateCheck.WhenChanged. Once ChangeDate is
        /// modified, an update also compares the original date, so if someone else has edited the
        /// row, the submit fails with a change conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
	}
}
