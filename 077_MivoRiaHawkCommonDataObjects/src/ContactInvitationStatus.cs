/*
 * Maps the contact_invitation_status lookup table: a byte Id, a name and a description, each with
 * an optional localized string-key id, and a creation date stamped by the database. Its Id has the
 * same type as Contact.InvitationStatusId, although no association between them is mapped.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "contact_invitation_status")]
    public class ContactInvitationStatus
    {
        /// <summary>
        /// Not database-generated, so callers supply each Id.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// Set by the database and read back on insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
