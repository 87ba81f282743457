using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Linq Class for table contact_invitation_status.
    /// </summary>
    [Table(Name = "contact_invitation_status")]
    public class ContactInvitationStatus
    {
        /// <summary>
        /// id field
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte Id { get; set; }
        /// <summary>
        /// name field
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }
        /// <summary>
        /// name_string_key_id field
        /// </summary>
        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? NameStringKeyId { get; set; }
        /// <summary>
        /// description field
        /// </summary>
        [Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Description { get; set; }
        /// <summary>
        /// description_string_key_id field
        /// </summary>
        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// create_date field
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
    }
}
