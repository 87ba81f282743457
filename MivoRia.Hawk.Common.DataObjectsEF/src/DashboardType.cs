/*
 * Maps a lookup row of dashboard_type with a byte key, name and description. Unlike most entities
 * here, the key carries no DatabaseGenerated attribute. ChangeLogId widens Id to long.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("dashboard_type")]
    public class DashboardType:IDataObject
    {

        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        public long ChangeLogId => Id;
    }
}
