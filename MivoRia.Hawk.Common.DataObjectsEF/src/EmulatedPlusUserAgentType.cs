/*
 * Maps a row of emulated_plus_user_agent_type with a short identity key, a name and description
 * each with an optional string key id, a user agent string and a mobile flag. It implements only
 * IDataObject. Its change and create dates are present but carry no contact ids.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("emulated_plus_user_agent_type")]
    public class EmulatedPlusUserAgentType : IDataObject
    {

        public long ChangeLogId => Id;

        /// <summary>
        /// The key is a short, so values are capped at 32767. ChangeLogId widens it to long.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The user agent text is held as a plain string with no parsing here.
        /// </summary>
        [Column("user_agent_string")]
        public string UserAgentString { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// DefaultValue adds no behaviour; an unset bool is already false and is written as false.
        /// </summary>
        [DefaultValue(false)]
        [Column("is_mobile_simulate")]
        public bool IsMobileSimulate { get; set; }
    }
}
