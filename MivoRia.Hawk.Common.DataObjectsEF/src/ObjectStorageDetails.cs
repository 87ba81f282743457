/*
 * Maps object_storage_details: provider id, region, server URL, bucket name, three binary columns,
 * a usage-flags byte, a name and a change date. The class implements IDataObject through an
 * expression-bodied ChangeLogId. Unlike most entities here, it has no create date or contact ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("object_storage_details")]
    public class ObjectStorageDetails : IDataObject
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The three byte[] properties map to binary columns. This class does no encoding or
        /// decoding of their contents.
        /// </summary>
        [Column("api_key")]
        public byte[] ApiKey { get; set; }

        [Column("api_secret")]
        public byte[] ApiSecret { get; set; }

        [Column("bucket_name")]
        public string BucketName { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("encryption_key")]
        public byte[] EncryptionKey { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("provider_id")]
        public byte ProviderId { get; set; }

        [Column("region")]
        public string Region { get; set; }

        [Column("server_url")]
        public string ServerUrl { get; set; }

        /// <summary>
        /// A single byte of flags, so at most 8 bits, with 0 when none is set.
        /// </summary>
        [Column("usage_flags")]
        public byte UsageFlags { get; set; }

        /// <summary>
        /// Returns Id as long, for example 9 gives 9. It is expression-bodied and not mapped.
        /// </summary>
        public long ChangeLogId => Id;
    }
}
