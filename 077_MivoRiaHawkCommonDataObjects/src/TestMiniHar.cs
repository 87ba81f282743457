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
	/// Maps to the Db Table "[dbo].[test_mini_har]"
	/// </summary> 
	[Table( Name = "test_mini_har" )]
	public class TestMiniHar : IChangeAndCreateDate
	{
	#region properties
		/// <summary>
		/// Maps to column "object_type_id".
		/// </summary>
		[Column( Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never, IsPrimaryKey = true, IsDbGenerated = false, CanBeNull = false )]
		public Byte ObjectTypeId { get; set; }

		/// <summary>
		/// Maps to column "object_id".
		/// </summary>
		[Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never, IsPrimaryKey = true, IsDbGenerated = false, CanBeNull = false )]
		public Int64 ObjectId { get; set; }

		/// <summary>
		/// Maps to column "mini_har_data_gzip".
		/// </summary>
		[Column( Name = "mini_har_data_gzip", DbType = "VARBINARY(max)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte[] MiniHarDataGzip { get; set; }

		/// <summary>
		/// Maps to column "change_date".
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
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
