using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A host collection blacklist.
	/// </summary>
	[Table( Name = "host_collection_blacklist" )]
	public class HostCollectionBlacklist
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>   The identifier. </value>
		[Column( Name = "id", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true,
			DbType = "INT" )]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>   The name. </value>
		[Column( Name = "name", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "NVARCHAR(64)" )]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the regex pattern.
		/// </summary>
		/// <value>   The regex pattern. </value>
		[Column( Name = "regex_pattern", UpdateCheck = UpdateCheck.Never, CanBeNull = false,
			DbType = "NVARCHAR(255)" )]
		public string RegexPattern { get; set; }

		/// <summary>
		/// Gets or sets the regex flags.
		/// </summary>
		/// <value>   The regex flags. </value>
		[Column( Name = "regex_flags", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT" )]
		public int? RegexFlags { get; set; }

		/// <summary>
		/// Gets or sets the name of the substitute.
		/// </summary>
		/// <value>   The name of the substitute. </value>
		[Column( Name = "substitute_name", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "NVARCHAR(64)"
		)]
		public string SubstituteName { get; set; }

		/// <summary>
		/// Gets or sets the change date.
		/// </summary>
		/// <value>   The change date. </value>
		[Column( Name = "change_date", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false,
			DbType = "DATETIME" )]
		public System.DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the change contact.
		/// </summary>
		/// <value>   The identifier of the change contact. </value>
		[Column( Name = "change_contact_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT" )]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Gets or sets the create date.
		/// </summary>
		/// <value>   The create date. </value>
		[Column( Name = "create_date", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false, DbType = "DATETIME"
		)]
		public System.DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the create contact.
		/// </summary>
		/// <value>   The identifier of the create contact. </value>
		[Column( Name = "create_contact_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT" )]
		public int? CreateContactId { get; set; }
	}
}
