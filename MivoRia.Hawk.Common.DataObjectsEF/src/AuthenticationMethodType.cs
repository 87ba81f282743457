using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// authentication_method_type type [Table(authentication_method_type)]
    /// </summary>
    [Table("authentication_method_type")]
    public class AuthenticationMethodType
    {
		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Byte Id { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column("name")]
        public String Name { get; set; }

		/// <summary>
		/// NameStringKeyId
		/// </summary>
		[Column("name_string_key_id")]
        public Int32? NameStringKeyId { get; set; }

		/// <summary>
		/// Description
		/// </summary>
		[Column("description")]
        public String Description { get; set; }

		/// <summary>
		/// DescriptionStringKeyId
		/// </summary>
		[Column("description_string_key_id")]
        public Int32? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// CreateDate
		/// </summary>
		[Column("create_date")]
        public DateTime CreateDate { get; set; }

	}
}
