/*
 * Maps clickhouse_cluster rows, each describing a cluster by name, host, description, status,
 * flags and connection string. It implements none of the data-object interfaces and has no
 * ChangeLogId or contact columns, only change and create dates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("clickhouse_cluster")]
    public class ClickHouseCluster
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("host_name")]
        public string HostName { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("cluster_flags")]
        public byte ClusterFlags { get; set; }

        [Column("connection_string")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Both byte arrays are stored and returned exactly as the database holds them; this class
        /// does no conversion on them.
        /// </summary>
        [Column("connection_string_password")]
        public byte[] ConnectionStringPassword { get; set; }

        [Column("connection_string_password_key")]
        public byte[] ConnectionStringPasswordKey { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
