using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


using Mindbox.Data.Linq;
using Mindbox.Data.Linq.Mapping;


using System.ComponentModel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjects.Schema;
using MivoRia.Hawk.Common.Enums;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps to the Db Table "[dbo].[test_template_application_group]"
	/// </summary> 
	[Table( Name = "test_template_application_group" )]
	public class TestTemplateApplicationGroup : IDataObject
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true )]
		public Byte Id { get; set; }

		/// <summary>
		/// The ChangeLogId is the part of the version which fits into an Int64 (i.e. the Id)
		/// </summary>
		public Int64 ChangeLogId { get { return this.Id; } }

		/// <summary>
		/// Maps to column "name".
		/// </summary>
		[Column( Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Name { get; set; }

		/// <summary>
		/// Maps to column "description".
		/// </summary>
		[Column( Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true )]
		public string Description { get; set; }

		/// <summary>
		/// Maps to column "change_date".
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Maps to column "change_contact_id".
		/// </summary>
		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true )]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Maps to column "create_date".
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false )]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Maps to column "create_contact_id".
		/// </summary>
		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true )]
		public Int32? CreateContactId { get; set; }
	#endregion
	}
}
