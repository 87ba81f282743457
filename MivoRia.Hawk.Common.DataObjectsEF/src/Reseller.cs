/*
 * Maps a reseller row: a name, status, time zone, language and week-start setting, then two
 * parallel address blocks, one for contact details and one for billing, and the create/change
 * audit columns. The blocks share the same set of fields, with columns prefixed contact_ or
 * billing_, and billing adds BillingName.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("reseller")]
    public class Reseller : IChangeAndCreateDate , ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue only records 0 as metadata for designers and serializers and does not set
        /// the property; a new Reseller starts at 0 because that is the byte default.
        /// </summary>
        [Column("status_type_id")]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("timezone_id")]
        public byte TimeZoneId { get; set; }

        [Column("language_id")]
        public byte LanguageId { get; set; }

        [Column("is_start_of_week_monday")]
        public bool IsStartOfWeekMonday { get; set; }

        [Column("contact_address")]
        public string ContactAddress { get; set; }

        [Column("contact_address2")]
        public string ContactAddress2 { get; set; }

        [Column("contact_city")]
        public string ContactCity { get; set; }

        [Column("contact_country_state")]
        public string ContactCountryState { get; set; }

        [Column("contact_postal_code")]
        public string ContactPostalCode { get; set; }

        /// <summary>
        /// Country ids are non-nullable shorts, so an unset country is stored as 0 rather than
        /// NULL; the same holds for BillingCountryId.
        /// </summary>
        [Column("contact_country_id")]
        public short ContactCountryId { get; set; }

        [Column("contact_work_phone")]
        public string ContactWorkPhone { get; set; }

        [Column("contact_fax")]
        public string ContactFax { get; set; }

        [Column("billing_name")]
        public string BillingName { get; set; }

        [Column("billing_address")]
        public string BillingAddress { get; set; }

        [Column("billing_address2")]
        public string BillingAddress2 { get; set; }

        [Column("billing_city")]
        public string BillingCity { get; set; }

        [Column("billing_country_state")]
        public string BillingCountryState { get; set; }

        [Column("billing_postal_code")]
        public string BillingPostalCode { get; set; }

        [Column("billing_country_id")]
        public short BillingCountryId { get; set; }

        [Column("billing_work_phone")]
        public string BillingWorkPhone { get; set; }

        [Column("billing_fax")]
        public string BillingFax { get; set; }

        /// <summary>
        /// The two dates are non-nullable while ChangeContactId and CreateContactId are nullable,
        /// so a row always carries dates even when no contact id was recorded.
        /// </summary>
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
