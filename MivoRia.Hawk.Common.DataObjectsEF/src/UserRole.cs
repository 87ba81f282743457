/*
 * Maps user_role rows: a named role scoped by an object type and an optional object id, with an
 * optional name string key and audit columns. ChangeLogId widens the identity key to long for
 * IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_role")]
    public class UserRole : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Unlike most object_id properties in these classes, this one is a nullable int rather
        /// than a long, so ids above 2,147,483,647 cannot be held here.
        /// </summary>
        [Column("object_id")]
        public int? ObjectId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable companion to Name, where null means no string key is stored; nothing in this
        /// class keeps the two in step.
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;

    }
}
