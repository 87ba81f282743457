/*
 * Maps glimpse_sonar_device, a named device owned by a user in a division and sonar group. It
 * carries an alias, device flags, status, last activity time, an uninstall marker and audit
 * fields, and exposes its key through ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_sonar_device")]
    public partial class GlimpseSonarDevice : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// An unmapped read-only property; Id is returned as a long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// The owning user's id is a long, while the device's own key is an int.
        /// </summary>
        [Column("user_id")]
        public long UserId { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("glimpse_sonar_group_id")]
        public int GlimpseSonarGroupId { get; set; }

        [Column("device_name")]
        public string DeviceName { get; set; }

        [Column("alias_name")]
        public string AliasName { get; set; }

        [Column("device_flags")]
        public int DeviceFlags { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Non-nullable, so a new instance holds DateTime.MinValue until it is assigned.
        /// </summary>
        [Column("last_activity_date")]
        public System.DateTime LastActivityDate { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }

        /// <summary>
        /// A plain bool, false on a new instance, stored separately from StatusTypeId so each can
        /// be read on its own.
        /// </summary>
        [Column("is_uninstalled")]
        public bool IsUninstalled { get; set; }
    }
}
