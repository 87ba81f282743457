/*
 * Maps test_folder_type as a lookup of byte id and name. ChangeLogId widens the byte Id to long,
 * so ids 0 to 255 come through as the same numbers.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_folder_type")]
    public class TestFolderType : IDataObject
    {
        public long ChangeLogId => this.Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

    }
}
