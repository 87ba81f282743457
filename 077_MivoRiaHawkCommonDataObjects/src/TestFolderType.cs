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
	/// Maps to the Db Table "[dbo].[test_folder_type]"
	/// </summary> 
	[Table( Name = "test_folder_type" )]
	public class TestFolderType : IDataObject
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, IsPrimaryKey = true )]
		public Byte Id { get; set; }

		/// <summary>
		/// The ChangeLogId is the part of the version which fits into an Int64 (i.e. the Id)
		/// </summary>
		public Int64 ChangeLogId { get { return this.Id; } }

		/// <summary>
		/// Maps to column "name".
		/// </summary>
		[Column( Name = "name", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Name { get; set; }
	#endregion
	}
}
