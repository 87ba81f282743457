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
	/// Maps to the Db Table "[dbo].[test_request_data]"
	/// </summary> 
	[Table( Name = "test_request_data" )]
	public class TestRequestData : IDataObject, IChangeAndCreateDate
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "INT", UpdateCheck = UpdateCheck.Never, IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false )]
		public Int32 Id { get; set; }

		/// <summary>
		/// Maps to column "test_id".
		/// </summary>
		[Column( Name = "test_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, CanBeNull = false )]
		public Int64 TestId { get; set; }

		/// <summary>
		/// Maps to column "data".
		/// </summary>
		[Column( Name = "data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Data { get; set; }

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

		/// <summary>
		/// The ChangeLogId is the part of the version which fits into an Int64 (i.e. the TestId)
		/// </summary>
		public Int64 ChangeLogId { get { return this.TestId; } }

		/// <summary>
		/// Maps to column "transaction_script_type_id".
		/// </summary>
		[Column( Name = "transaction_script_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public Byte? ApiTransactionScriptTypeId { get; set; }
		#endregion
	}
}
