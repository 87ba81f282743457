/*
 * Maps the organization_global table: an int id, a name and a creation date, with no interface.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("organization_global")]
    public class OrganizationGlobal
    {
        /// <summary>
        /// The database assigns this int key on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
