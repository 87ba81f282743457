/*
 * Maps a router_host row that ties a country, state and city to a single string of hosts or IP
 * ranges, with a status code and create/change audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("router_host")]
    public class RouterHost 
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("country_abbreviation")]
        public string CountryAbbreviation { get; set; }

        [Column("state_abbreviation")]
        public string StateAbbreviation { get; set; }

        [Column("city")]
        public string City { get; set; }

        /// <summary>
        /// Many hosts or ranges are packed into this one string column, and this class does no
        /// splitting or parsing of the packed value.
        /// </summary>
        [Column("denormalized_hosts_or_ip_ranges")]
        public string DenormalizedHostsOrIpRanges { get; set; }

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
