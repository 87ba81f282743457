using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


using Mindbox.Data.Linq;
using Mindbox.Data.Linq.Mapping;


using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjects.Schema;
using MivoRia.Hawk.Common.Enums;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps to the Db Table "[dbo].[test_category]"
	/// </summary> 
	[Table( Name = "test_category" )]
	public class TestCategory : IChangeAndCreateDate
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "BIGINT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true )]
		public Int64 Id { get; set; }

		/// <summary>
		/// Maps to column "test_id".
		/// </summary>
		[Column( Name = "test_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Int64 TestId { get; set; }

		/// <summary>
		/// Maps to column "category_id".
		/// </summary>
		[Column( Name = "category_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Int32 CategoryId { get; set; }

		/// <summary>
		/// Maps to column "status_type_id".
		/// </summary>
		[Column( Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte StatusTypeId { get; set; }

		/// <summary>
		/// Maps to column "change_date".
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false )]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Maps to column "change_contact_id".
		/// </summary>
		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Maps to column "create_date".
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false )]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Maps to column "create_contact_id".
		/// </summary>
		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public Int32? CreateContactId { get; set; }
	#endregion
	}
}
