using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A data-structure which maps an ajax domain to a Glimpse site
	/// </summary>
	[Table(Name="associated_glimpse_site_ajax_domain")]
	public class AssociatedGlimpseSiteAjaxDomain : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Gets the audit log ID
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The audit log ID is the int key widened to long. It is 0 until inserted.
				return Id;
			}
		}

		#region Identifiers
		/// <summary>
		/// The indetifier of the row. Mapped to the <c>id</c> column in the database.
		/// </summary>
		[Column (Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id {
			get;
			set;
		}

		#region Domains
		/// <summary>
		/// The origin server's host-name. Mapped to the <c>domain_url</c> column in the database.
		/// </summary>
		[Column (Name = "domain_url", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string DomainUrl
		{
			// Stored as NVARCHAR(255), so a longer host name fails on write.
			get;
			set;
		}
		#endregion

		/// <summary>
		/// The identifier of the division in which the Glimpse site is defined in. Mapped to the <c>division_id</c> column in the database.
		/// </summary>
		[Column (Name = "division_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int DivisionId
		{
			// Stored alongside GlimpseSiteId. The two values are kept independently by this class.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the Glimpse site to which the ajax domain is being mapped to. Mapped to the <c>glimpse_site_id</c> column in the database.
		/// </summary>
		[Column (Name = "glimpse_site_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int GlimpseSiteId
		{
			get;
			set;
		}
		#endregion

		#region IChangeAndCreateDate

        /// <summary>
        /// The date of the last change made to the row. Mapped to the <c>change_date</c> column in the database.
        /// </summary>
		[Column(Name = "change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate {
			// Must be set by the caller. The database does not fill it.
			get;
			set;
		}

        /// <summary>
        /// The identifier of the account contact which was used in the last change to the row. Mapped to the <c>change_contact_id</c> column in the database.
        /// </summary>
		[Column(Name = "change_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId {
			get;
			set;
		}

		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			// Generated on insert. Any locally set value is replaced by AutoSync.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the account contact which created the row. Mapped to the <c>create_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		#endregion
	}
}
