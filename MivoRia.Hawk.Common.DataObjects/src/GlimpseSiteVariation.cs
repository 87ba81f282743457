/*
 * Maps one row of the glimpse_site_variation table to a LINQ to SQL entity, with site, status,
 * name, token and index columns plus change and create tracking columns. The database generates Id
 * and CreateDate, and LINQ to SQL reads them back after an insert. Columns marked WhenChanged take
 * part in the concurrency check on update only when their value changed; the create columns marked
 * Never are left out of that check.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Variation
	/// </summary>
	[Table(Name = "glimpse_site_variation")]
	public class GlimpseSiteVariation : IDataObject, IChangeAndCreateDate
	{
		#region ____________________________________________________________ Main fields

		/// <summary>
		/// Id
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// For change log
		/// </summary>
		public long ChangeLogId
		{
			// This property has no Column attribute, so LINQ to SQL does not map it and it is
			// read-only; it always mirrors Id. On a new object that is not yet inserted, Id is
			// still 0, so this returns 0 until the insert syncs the generated key back.
			get
			{
				// The int widens to long without loss, so an Id of 42 gives 42L.
				return this.Id;
			}
		}

		/// <summary>
		/// Division id
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int DivisionId { get; set; }

		/// <summary>
		/// Site id - site id
		/// </summary>
		[Column(Name = "site_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int SiteId { get; set; }

		/// <summary>
		/// Status type id
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string Name { get; set; }

		/// <summary>
		/// Token
		/// </summary>
		[Column(Name = "token", DbType = "VARCHAR(60)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string Token { get; set; }

		/// <summary>
		/// Index
		/// </summary>
		[Column(Name = "variation_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte VariationIndex { get; set; }

		#endregion ____________________________________________________________ Main fields

		#region ____________________________________________________________ Tracking fields

		/// <summary>
		/// Change date
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Change contact id
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Create date
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false, AutoSync = AutoSync.OnInsert, IsDbGenerated = true)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Create contact id
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
		public int? CreateContactId { get; set; }

		#endregion ____________________________________________________________ Tracking fields
	}
}
