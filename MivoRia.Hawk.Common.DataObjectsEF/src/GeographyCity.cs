/*
 * Maps the geography_city table. Each city links to a required country and an optional state, and
 * carries optional coordinates, a name and abbreviation with optional string key references, and
 * audit fields. Like the other IDataObject entities here, it exposes its int key through
 * ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("geography_city")]
    public partial class GeographyCity : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject
    {
        /// <summary>
        /// Unmapped because it has no setter; it returns Id widened to long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Stored as a short, so a country id above 32767 cannot be held here.
        /// </summary>
        [Column("country_id")]
        public short CountryId { get; set; }

        [Column("state_id")]
        public Nullable<int> StateId { get; set; }

        [Column("abbreviation")]
        public string Abbreviation { get; set; }

        [Column("abbreviation_string_key_id")]
        public Nullable<int> AbbreviationStringKeyId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public Nullable<int> NameStringKeyId { get; set; }

        /// <summary>
        /// Single-precision floats keep about seven significant digits, so stored coordinates are
        /// approximate.
        /// </summary>
        [Column("latitude")]
        public Nullable<float> Latitude { get; set; }

        [Column("longitude")]
        public Nullable<float> Longitude { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }
    }
}
