/*
 * Maps wpt_browser_type rows with a name, a separate WptName, a status, and create and change
 * dates. It declares ICreateDate yet also carries a ChangeDate, though no ChangeContactId.
 * ChangeLogId widens the short key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_browser_type")]
    
    public class WptBrowserType : IDataObject, ICreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("wpt_name")]
        public string WptName { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("status_type_id")]
        [System.ComponentModel.DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; } = DateTime.Now;

        public long ChangeLogId => Id;

    }
}
