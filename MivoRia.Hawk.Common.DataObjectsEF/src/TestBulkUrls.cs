/*
 * Maps test_bulk_urls rows, each pairing a TestId of the same long type as Test.Id with a file
 * name, a Guid stream id and the Urls content held as a byte array, plus audit dates. Id is an int
 * identity supplied by the database on insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("test_bulk_urls")]
    public class TestBulkUrls : IChangeAndCreateDate, ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public int Id { get; set; }

        [Column("test_id")]
        public long TestId { get; set; }

        [Column("file_name")]
        public string FileName { get; set; }

        /// <summary>
        /// Non-nullable Guid, so an unset value is Guid.Empty rather than NULL.
        /// </summary>
        [Column("stream_id")]
        public Guid StreamId { get; set; }

        [Column("urls")]
        public byte[] Urls { get; set; }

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
