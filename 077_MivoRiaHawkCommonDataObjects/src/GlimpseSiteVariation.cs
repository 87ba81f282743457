/*
 * Maps one row of glimpse_site_variation through LINQ to SQL attributes. It has the same key,
 * site, status and audit columns as the page-group mapping, but stores VariationIndex and no path
 * pattern or order number. ChangeLogId is unmapped and reuses the generated Id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_site_variation")]
	public class GlimpseSiteVariation : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
			get
            {
                return Id;
            }
        }
        /// <summary>
        /// Filled by the database on insert and copied back by AutoSync.OnInsert, so it reads 0
        /// until then.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }
		[Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 DivisionId { get; set; }
		[Column(Name = "site_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 SiteId { get; set; }
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }
		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		/// <summary>
		/// Unlike the page-group token, this one is declared not null.
		/// </summary>
		[Column(Name = "token", DbType = "VARCHAR(60)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Token { get; set; }
		/// <summary>
		/// TINYINT maps to Byte, so an index can only range from 0 to 255.
		/// </summary>
		[Column(Name = "variation_index", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte VariationIndex { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// Supplied by the database on insert and never part of an update's concurrency check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}
