/*
 * Maps each row of associated_glimpse_site_ajax_domain, linking a domain URL to a glimpse site
 * within a division. The database generates Id and CreateDate on insert. The change fields come
 * from the caller.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_glimpse_site_ajax_domain")]
    public class AssociatedGlimpseSiteAjaxDomain : IDataObject, IChangeAndCreateDate
    {
        /// <inheritdoc />
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        /// <summary>
        /// Required and limited to 255 characters by the column type. This class does no length or
        /// null check, so such values fail only when the row is written.
        /// </summary>
        [Column(Name = "domain_url", CanBeNull = false, DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String DomainUrl { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 DivisionId { get; set; }

        [Column(Name = "glimpse_site_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 GlimpseSiteId { get; set; }

        /// <summary>
        /// Supplied by the caller, since only Id and CreateDate are read back after insert. Changes
        /// to it are never part of conflict detection.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
    }
}
