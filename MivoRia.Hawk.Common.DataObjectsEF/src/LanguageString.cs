using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// A localized string, the associated <see cref="LanguageStringKey"/>, and its language
    /// </summary>
    [Table("language_string")]
    public class LanguageString : IChangeAndCreateDate
    {
        /// <summary>
        /// This class is not an IDataObject and has no ChangeLogId, so its changes are not keyed in
        /// the change log.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// LanguageId and StringKeyId together pick out one string key in one language.
        /// </summary>
        [Column("language_id")]
        public byte LanguageId { get; set; }

        [Column("string_key_id")]
        public int StringKeyId { get; set; }

        /// <summary>
        /// The string value, i.e. the string to associate with the argument-supplied Language
        /// </summary>
        [Column("string_value")]
        public string StringValue { get; set; }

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
