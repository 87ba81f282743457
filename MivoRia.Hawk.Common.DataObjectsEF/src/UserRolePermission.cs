/*
 * Maps user_role_permission rows that attach a permission id and an int of permission bit flags to
 * a role id, with audit columns. ChangeLogId widens the identity key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_role_permission")]
    public class UserRolePermission : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("user_role_id")]
        public int UserRoleId { get; set; }

        [Column("permission_id")]
        public int PermissionId { get; set; }

        /// <summary>
        /// A non-nullable 32-bit flags field, so at most 32 distinct bits fit, and an unset value
        /// reads 0, meaning no bit is set.
        /// </summary>
        [Column("permission_bit_flags")]
        public int PermissionBitFlags { get; set; }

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
