/*
 * Maps test_mini_har rows, each holding a byte payload for an ObjectTypeId and ObjectId pair plus
 * audit dates. [Keyless] tells EF Core the type has no primary key. Such entities can be queried,
 * but they are not change-tracked, and SaveChanges does not insert, update or delete them.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_mini_har")]
    [Keyless]
    public class TestMiniHar : IChangeAndCreateDate, ICreateDate
    {
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        /// <summary>
        /// Holds the stored bytes unchanged. This class neither compresses nor decompresses them.
        /// </summary>
        [Column("mini_har_data_gzip")]
        public byte[] MiniHarDataGzip { get; set; }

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
