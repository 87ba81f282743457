/*
 * Maps one row of the dashboard_public_link table to a LINQ to SQL object that ties a dashboard to
 * a short URL suffix, an optional description and audit columns. The database fills Id and
 * CreateDate on insert, and LINQ to SQL reads them back into the object. Callers set ChangeDate
 * and the contact columns. ChangeLogId exposes the key as a long for change logging.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "dashboard_public_link")]
    public class DashboardPublicLink : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the int key to long, so Id 42 gives 42. Before insert, while Id is still 0, it
        /// returns 0.
        /// </summary>
        public long ChangeLogId
        {
            get 
			{
				return Id;
			}
        }
        
        /// <summary>
        /// AutoSync.OnInsert copies the identity value the database generates back into Id after
        /// SubmitChanges inserts the row.
        /// </summary>
        [Column(Name = "id", DbType = ("INT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        /// <summary>
        /// With UpdateCheck.Never, this column is left out of the optimistic concurrency check that
        /// LINQ to SQL adds to UPDATE statements.
        /// </summary>
        [Column(Name = "dashboard_id", DbType = ("INT"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int DashboardId { get; set; }
        [Column(Name = "generated_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime GeneratedDate { get; set; }
        /// <summary>
        /// The column is non-null and holds at most four characters.
        /// </summary>
        [Column(Name = "url_suffix", DbType = ("NVARCHAR(4)"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string UrlSuffix { get; set; }
        [Column(Name = "description", DbType = ("VARCHAR(64)"), UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Any value set here before insert is ignored in favour of the one the database generates.
        /// </summary>
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
