/*
 * Maps proxy_config rows, each a named proxy setting for one division with a status, a proxy type,
 * a proxy URL, bypass URLs and audit columns.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("proxy_config")]
    public class ProxyConfig : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the int Id widened to long, so ChangeLogId always equals the key value.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("proxy_type_id")]
        public byte ProxyTypeId { get; set; }

        /// <summary>
        /// ProxyUrl is a plain string, and the class does no URL parsing or validation.
        /// </summary>
        [Column("proxy_url")]
        public string ProxyUrl { get; set; }

        /// <summary>
        /// The property name is singular but it maps to proxy_bypass_urls. Because the Column
        /// attribute binds by that name, renaming the property would not change the column.
        /// </summary>
        [Column("proxy_bypass_urls")]
        public string ProxyBypassUrl { get; set; }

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
