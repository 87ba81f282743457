/*
 * Maps one row of user_access through LINQ to SQL: an account record with email, password, status,
 * blocking and forgot-password fields, bit flags, and the create and change audit columns. The
 * database generates both Id and CreateDate on insert and LINQ to SQL copies them back.
 * ChangeLogId and CreateDate therefore hold real values only after the row has been submitted.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "user_access")]
    public class UserAccess : IDataObject, IChangeAndCreateDate
    {
        #region IChangeLogId Members

        public long ChangeLogId
        {
            // Widens the int key to long; before insert Id is still 0, so this returns 0.
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// NVARCHAR columns hold Unicode text; the email is required, while the SAML namespace may
        /// be NULL.
        /// </summary>
        [Column(Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Email { get; set; }

        [Column(Name = "saml_namespace", DbType = "NVARCHAR(195)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string SamlNamespace { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Nullable bools map BIT columns that allow NULL, so null here is stored apart from false.
        /// </summary>
        [Column(Name = "is_blocked", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
        public bool? IsBlocked { get; set; }

        [Column(Name = "last_login_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? LastLoginDate { get; set; }

        [Column(Name = "last_password_change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime LastPasswordChangeDate { get; set; }

        [Column(Name = "password", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Password { get; set; }

        [Column(Name = "suppress_alerts", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
        public bool? SuppressAlerts { get; set; }

        [Column(Name = "forgot_password_expiration", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? ForgotPasswordExpiration { get; set; }

        [Column(Name = "forgot_password_status_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ForgotPasswordStatusId { get; set; }

        [Column(Name = "forgot_password_guid", DbType = "VARCHAR(40)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string ForgotPasswordGuid { get; set; }

        /// <summary>
        /// Nullable INT, so a null value and zero are stored differently.
        /// </summary>
        [Column(Name = "user_access_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? UserAccessBitFlags { get; set; }

        /// <summary>
        /// ChangeDate is required but, unlike the other updatable columns, it is never compared in
        /// the optimistic-concurrency check.
        /// </summary>
        [Column(IsPrimaryKey = false, Name = "change_date", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, CanBeNull = false, DbType = "DATETIME")]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// The contact ids use AutoSync.Never, so values the database writes to them are not read
        /// back into these properties.
        /// </summary>
        [Column(IsPrimaryKey = false, Name = "change_contact_id", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, DbType = "INT", AutoSync = AutoSync.Never)]
        public int? ChangeContactId { get; set; }

        [Column(IsPrimaryKey = false, IsDbGenerated = true, Name = "create_date", UpdateCheck = UpdateCheck.Never, CanBeNull = false, DbType = "DATETIME", AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(IsPrimaryKey = false, Name = "create_contact_id", UpdateCheck = UpdateCheck.Never, IsDbGenerated = false, DbType = "INT", AutoSync = AutoSync.Never)]
        public int? CreateContactId { get; set; }
    }
}
