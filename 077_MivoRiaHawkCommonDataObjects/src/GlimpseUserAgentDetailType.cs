using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A glimpse user agent detail type.
	/// </summary>
	[Table( Name = "glimpse_user_agent_detail_type" )]
	public class GlimpseUserAgentDetailType
	{
		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>   The id. </value>
		[Column( Name = "id", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = System.Data.Linq.Mapping.AutoSync.OnInsert, DbType = "INT"
		)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the status type.
		/// </summary>
		/// <value>   The identifier of the status type. </value>
		[Column( Name = "status_type_id", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "TINYINT"
		)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the detail category.
		/// </summary>
		/// <value>   The identifier of the detail category. </value>
		[Column( Name = "detail_category_id", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "TINYINT"
		)]
		public byte DetailCategoryId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the detail.
		/// </summary>
		/// <value>   The identifier of the detail. </value>
		[Column( Name = "detail_id", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "TINYINT"
		)]
		public byte DetailId { get; set; }

		/// <summary>
		/// Gets or sets the name of the detail.
		/// </summary>
		/// <value>   The name of the detail. </value>
		[Column( Name = "detail_name", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "VARCHAR(64)" )]
		public string DetailName { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the detail name string.
		/// </summary>
		/// <value>   The identifier of the detail name string. </value>
		[Column( Name = "detail_name_string_key_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT"
		)]
		public int? DetailNameStringKeyId { get; set; }

		/// <summary>
		/// Lazy holder for the string key row. It is joined on DetailNameStringKeyId, so a null id
		/// leaves no key loaded.
		/// </summary>
		private EntityRef<StringKey> _detailNameStringKeyRef;

		/// <summary>
		/// Gets or sets the detail name string key.
		/// </summary>
		/// <value>   The detail name string key. </value>
		[Association( Storage = "_detailNameStringKeyRef", ThisKey = "DetailNameStringKeyId" )]
		public StringKey DetailNameStringKey
		{
			// Reads through the EntityRef. Under a DataContext the first read can load the row by
			// its key.
			get { return _detailNameStringKeyRef.Entity; }
			// Setting the entity here does not by itself copy a key into DetailNameStringKeyId.
			set { _detailNameStringKeyRef.Entity = value; }
		}

		/// <summary>
		/// Created at construction so the getter never returns null, even on an object that is not
		/// attached.
		/// </summary>
		private EntitySet<LanguageString> _detailNameLanguageStrings = new EntitySet<LanguageString>();

		/// <summary>
		/// Gets or sets the detail name language string.
		/// </summary>
		/// <value>   The detail name language string. </value>
		[Association( Storage = "_detailNameLanguageStrings", ThisKey = "DetailNameStringKeyId",
			OtherKey = "StringKeyId" )]
		public EntitySet<LanguageString> DetailNameLanguageString
		{
			// Returns the same set instance every time, so callers may hold on to it.
			get { return _detailNameLanguageStrings; }
			// Assign replaces the contents of the existing set and keeps the instance, so tracking
			// stays bound to the field.
			set { _detailNameLanguageStrings.Assign( value ); }
		}

		/// <summary>
		/// Gets or sets the order number.
		/// </summary>
		/// <value>   The order number. </value>
		[Column( Name = "order_number", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "TINYINT"
		)]
		public byte OrderNumber { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the parent detail category.
		/// </summary>
		/// <value>   The identifier of the parent detail category. </value>
		[Column( Name = "parent_detail_category_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "TINYINT"
		)]
		public byte? ParentDetailCategoryId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the parent detail.
		/// </summary>
		/// <value>   The identifier of the parent detail. </value>
		[Column( Name = "parent_detail_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "TINYINT"
		)]
		public byte? ParentDetailId { get; set; }

		/// <summary>
		/// Gets or sets the regex pattern.
		/// </summary>
		/// <value>   The regex pattern. </value>
		[Column( Name = "regex_pattern", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "VARCHAR(4000)" )]
		public string RegexPattern { get; set; }

		/// <summary>
		/// Gets or sets the regex flags.
		/// </summary>
		/// <value>   The regex flags. </value>
		[Column( Name = "regex_flags", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT" )]
		public int? RegexFlags { get; set; }

		/// <summary>
		/// Gets or sets the glimpse site type bit flags.
		/// </summary>
		/// <value>   The glimpse site type bit flags. </value>
		[Column( Name = "glimpse_site_type_bit_flags", UpdateCheck = UpdateCheck.Never, CanBeNull = false,
			DbType = "TINYINT" )]
		public byte GlimpseSiteTypeBitFlags { get; set; }

		/// <summary>
		/// Gets or sets the change date.
		/// </summary>
		/// <value>   The change date. </value>
		[Column( Name = "change_date", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false, DbType = "DATETIME" )]
		public DateTime ChangeDate { get; set; }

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
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the create contact.
		/// </summary>
		/// <value>   The identifier of the create contact. </value>
		[Column( Name = "create_contact_id", UpdateCheck = UpdateCheck.Never, CanBeNull = true, DbType = "INT" )]
		public int? CreateContactId { get; set; }
	}
}
