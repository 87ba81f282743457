using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// browser_type type [Table(browser_type)]
    /// </summary>
    [Table("browser_type")]
    public class BrowserType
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
		/// CreateDate
		/// </summary>
		[Column("create_date")]
        public DateTime CreateDate { get; set; }

	}

}
