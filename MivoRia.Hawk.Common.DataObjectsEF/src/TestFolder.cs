/*
 * Maps test_folder rows to an entity whose int identity Id is also exposed as long through the
 * getter-only ChangeLogId and ObjectId. Many columns share names and types with those on Test,
 * such as the authentication fields, schedule ids, Utilize...SettingTypeId bytes and round-robin
 * values. This class holds them on its own and copies nothing to or from Test. ParentId and
 * TestFolderTypeId are the references that only folders carry.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_folder")]
    public class TestFolder : IDataObject, IDataObjectWithId, ICanHaveAlertGroup, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Id is an int and widens implicitly to long, and every int fits, so no value is lost. For
        /// example, Id 42 gives ChangeLogId 42.
        /// </summary>
        public long ChangeLogId => this.Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("product_id")]
        public int ProductId { get; set; }

        /// <summary>
        /// Nullable and of the same type as Id. No navigation property is mapped, so reaching a
        /// parent folder means querying by this value.
        /// </summary>
        [Column("parent_id")]
        public int? ParentId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("authentication_method_type_id")]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column("authentication_username")]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// Raw bytes stored as given, with no conversion applied in this class.
        /// </summary>
        [Column("authentication_password")]
        public byte[] AuthenticationPassword { get; set; }

        [Column("authentication_password_key")]
        public byte[] AuthenticationPasswordKey { get; set; }

        [Column("run_minute_bit_flags")]
        public long? RunMinuteBitFlags { get; set; }

        [Column("test_schedule_id")]
        public int? TestScheduleId { get; set; }

        [Column("maintenance_schedule_id")]
        public int? MaintenanceScheduleId { get; set; }

        [Column("alert_group_id")]
        public int? AlertGroupId { get; set; }

        [Column("utilize_advanced_setting_type_id")]
        public byte UtilizeAdvancedSettingTypeId { get; set; }

        [Column("utilize_request_setting_type_id")]
        public byte UtilizeRequestSettingTypeId { get; set; }

        [Column("utilize_schedule_setting_type_id")]
        public byte UtilizeScheduleSettingTypeId { get; set; }

        [Column("utilize_alert_setting_type_id")]
        public byte UtilizeAlertSettingTypeId { get; set; }

        [Column("utilize_custom_test_data_setting_type_id")]
        public byte UtilizeCustomTestDataSettingTypeId { get; set; }

        [Column("round_robin_amount")]
        public byte? RoundRobinAmount { get; set; }

        [Column("round_robin_type_id")]
        public byte? RoundRobinTypeId { get; set; }

        [Column("cross_level_test_bit_flags")]
        public int? CrossLevelTestBitFlags { get; set; }

        [Column("synthetic_network_type_id")]
        public byte? SyntheticNetworkTypeId { get; set; }

        /// <summary>
        /// DefaultValue only records 1 as metadata and does not initialise the property, so a newly
        /// constructed TestFolder holds 0 until code assigns it.
        /// </summary>
        [Column("test_folder_type_id")]
        [DefaultValue((byte)1)]
        public byte TestFolderTypeId { get; set; }


        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("data_webhook_push_api_endpoint_id")]
        public int? DataWebhookPushApiEndpointId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Returns the same widened Id as ChangeLogId.
        /// </summary>
        public long ObjectId => Id;
    }
}
