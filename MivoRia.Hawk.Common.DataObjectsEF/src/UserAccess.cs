/*
 * Maps one user_access row per instance. Each row holds an email and SAML namespace, a status, an
 * optional blocked flag, a password string, forgot-password expiration, status and guid values, an
 * optional bit-flag int, and change/create audit columns. It implements IDataObject and
 * IChangeAndCreateDate, with ChangeLogId simply widening the identity key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_access")]
    public class UserAccess : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("email")]
        public string Email { get; set; }

        [Column("saml_namespace")]
        public string SamlNamespace { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Nullable, so a row can hold null as well as true or false, and callers decide how null
        /// is treated.
        /// </summary>
        [Column("is_blocked")]
        public bool? IsBlocked { get; set; }

        [Column("last_login_date")]
        public DateTime? LastLoginDate { get; set; }

        [Column("last_password_change_date")]
        public DateTime LastPasswordChangeDate { get; set; }

        [Column("password")]
        public string Password { get; set; }

        [Column("suppress_alerts")]
        public bool? SuppressAlerts { get; set; }

        [Column("forgot_password_expiration")]
        public DateTime? ForgotPasswordExpiration { get; set; }

        [Column("forgot_password_status_id")]
        public byte? ForgotPasswordStatusId { get; set; }

        [Column("forgot_password_guid")]
        public string ForgotPasswordGuid { get; set; }

        /// <summary>
        /// A nullable int of bit flags, so null and 0 are distinct stored values.
        /// </summary>
        [Column("user_access_bit_flags")]
        public int? UserAccessBitFlags { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Widens the int key to long with no other change; for example, Id 42 gives ChangeLogId
        /// 42. It has no setter.
        /// </summary>
        public long ChangeLogId => Id;

    }
}
