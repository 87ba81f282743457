/*
 * Maps contact rows, each holding an email and archived email, user and role ids, locale,
 * dashboard choices, invitation fields, notification and contact flag bits, name, company and
 * address, phones, comments and a page size, plus the shared audit columns. Besides the interfaces
 * the other tracked tables use, it implements IContactObject. Properties bind to columns by name,
 * so CountryStateName maps to country_state.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("contact")]
    public class Contact : IDataObject, IChangeAndCreateDate, ICreateDate, IContactObject
    {
        /// <summary>
        /// Unmapped, having no setter; it returns the int Id as a long.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Two access-restriction type ids are kept, this one and
        /// ContactRumAccessRestrictionTypeId, and both are required bytes.
        /// </summary>
        [Column("contact_test_access_restriction_type_id")]
        public byte ContactTestAccessRestrictionTypeId { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }
        
        [Column("email")]
        public string Email { get; set; }

        [Column("archived_email")]
        public string ArchivedEmail { get; set; }

        [Column("is_idp_provisioned")]
        public bool IsIdpProvisioned { get; set; }

        [Column("verified_contact_name")]
        public bool VerifiedContactName { get; set; }

        [Column("user_id")]
        public int? UserId { get; set; }
        
        [Column("user_role_id")]
        public int? UserRoleId { get; set; }
        
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        
        /// <summary>
        /// Nullable here, while the TimeZoneId and LanguageId on Client are required bytes.
        /// </summary>
        [Column("timezone_id")]
        public byte? TimeZoneId { get; set; }
        
        [Column("language_id")]
        public byte? LanguageId { get; set; }
        
        [Column("dashboard_id")]
        public int? DashboardId { get; set; }

        [Column("smartboard_id")]
        public int? SmartboardId { get; set; }

        /// <summary>
        /// Invitation data spans three columns: an expiry time, a status byte and a guid held as a
        /// string rather than a Guid.
        /// </summary>
        [Column("invitation_expiration")]
        public DateTime? InvitationExpiration { get; set; }

        [Column("invitation_status_id")]
        public byte? InvitationStatusId { get; set; }

        [Column("invitation_guid")]
        public string InvitationGuid { get; set; }

        /// <summary>
        /// A byte? gives 8 flag bits or null, while ContactBitFlags below is a required 32-bit int.
        /// </summary>
        [Column("notification_bit_flags")]
        public byte? NotificationBitFlags { get; set; }
        
        [Column("contact_bit_flags")]
        public int ContactBitFlags { get; set; }

        [Column("sms_email")]
        public string SmsEmail { get; set; }

        [Column("first_name")]
        public string FirstName { get; set; }

        [Column("last_name")]
        public string LastName { get; set; }

        [Column("middle_name")]
        public string MiddleName { get; set; }

        [Column("company_name")]
        public string CompanyName { get; set; }
        
        [Column("title")]
        public string Title { get; set; }

        [Column("address")]
        public string Address { get; set; }
        
        [Column("address2")]
        public string Address2 { get; set; }
        
        [Column("city")]
        public string City { get; set; }
        
        /// <summary>
        /// As on Client, the state is kept both as an id and as free text; CountryId is a nullable
        /// short here.
        /// </summary>
        [Column("country_state_id")]
        public int? CountryStateId { get; set; }

        [Column("country_state")]
        public string CountryStateName { get; set; }

        [Column("postal_code")]
        public string PostalCode { get; set; }
        
        [Column("country_id")]
        public short? CountryId { get; set; }
        
        [Column("work_phone")]
        public string WorkPhone { get; set; }
        
        [Column("mobile_phone")]
        public string MobilePhone { get; set; }
        
        [Column("home_phone")]
        public string HomePhone { get; set; }
        
        [Column("fax")]
        public string Fax { get; set; }

        [Column("comments")]
        public string Comments { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// A non-nullable int, so an unset page size saves as 0.
        /// </summary>
        [Column("page_size")]
        public int PageSize { get; set; }

        /// <summary>
        /// These two are typed Guid?, unlike InvitationGuid, so the provider handles them as GUID
        /// values and null means none.
        /// </summary>
        [Column("wpt_email_verification_guid")]
        public Guid? WptEmailVerificationGuid { get; set; }

        [Column("wpt_login_token_guid")]
        public Guid? WptLoginTokenGuid { get; set; }

        [Column("contact_rum_access_restriction_type_id")]
        public byte ContactRumAccessRestrictionTypeId { get; set; }

        /// <summary>
        /// A free-text string; no format is enforced here.
        /// </summary>
        [Column("voice_call_number")]
        public string VoiceCallNumber { get; set; }
    }
}
