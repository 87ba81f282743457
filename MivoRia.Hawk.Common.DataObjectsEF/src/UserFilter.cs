/*
 * Maps user_filter rows that link a contact to an object, identified by an ObjectTypeId and
 * ObjectId pair, along with a status and audit columns. It implements IChangeAndCreateDate but not
 * IDataObject, so, unlike UserAccess and UserRole, it exposes no ChangeLogId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_filter")]
    public class UserFilter : IChangeAndCreateDate
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("contact_id")]
        public int ContactId { get; set; }

        /// <summary>
        /// The object reference is split across two non-nullable columns, a byte type and a long
        /// id, so every row holds both; an instance that never had them set reads 0 for each.
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

    }
}
