/*
 * Exposes wpt_test_history rows under the same property names WptInstantTest uses where it can.
 * CreateDate reads test_start_time and WaterfallId reads test_id, while ClientId takes the place
 * of the division and location columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_test_history")]
    public class WptInstantTestLegacy : IDataObject, ICreateDate
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("test_start_time")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Not mapped, so it is never stored or loaded and stays null on objects that are read
        /// back.
        /// </summary>
        [NotMapped]
        public int? CreateContactId { get; set; }

        [Column("client_id")]
        public int ClientId { get; set; }
        
        [Column("test_id")]
        public string WaterfallId { get; set; }

        public long ChangeLogId => Id;
    }
}
