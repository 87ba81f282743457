/*
 * Maps one row of the glimpse_site_page_group table to an object through LINQ to SQL attributes,
 * so a DataContext can query, insert and update it. Each property with a Column attribute is one
 * column, while ChangeLogId has none and only exposes the key. Id and CreateDate are filled by the
 * database and read back after an insert, so they hold real values only once changes have been
 * submitted.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_site_page_group")]
	public class GlimpseSitePageGroup : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the Int32 key to long and is not stored, so before an insert it reports 0 just as
        /// Id does.
        /// </summary>
        public long ChangeLogId
        {
			get
            {
                return Id;
            }
        }
        /// <summary>
        /// The database assigns the key, so a value set here before insert is not sent;
        /// AutoSync.OnInsert copies the generated key back after submit.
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
		/// Token has no CanBeNull = false, unlike Name, so a null token is accepted here.
		/// </summary>
		[Column(Name = "token", DbType = "VARCHAR(60)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Token { get; set; }
		[Column(Name = "page_group_index", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte PageGroupIndex { get; set; }
		[Column(Name = "path_regex_pattern", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string PathRegexPattern { get; set; }
		/// <summary>
		/// The pattern and its flags are separate nullable columns, and nothing in this class
		/// requires both to be set together.
		/// </summary>
		[Column(Name = "path_regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? PathRegexFlags { get; set; }
		[Column(Name = "order_number", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte OrderNumber { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// IsDbGenerated keeps CreateDate out of the insert so the database fills it, and
        /// UpdateCheck.Never keeps both creation columns out of the update concurrency check.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
	}
}
