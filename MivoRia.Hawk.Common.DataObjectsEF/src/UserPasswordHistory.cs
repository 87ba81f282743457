/*
 * Maps user_password_history rows, each pairing a user id with a stored password string and its
 * creation time. It implements no data-object or audit interface and has no change columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_password_history")]
    public class UserPasswordHistory
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Non-nullable int, so an unset instance carries user id 0.
        /// </summary>
        [Column("user_id")]
        public int UserId { get; set; }

        [Column("password")]
        public string Password { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
}
