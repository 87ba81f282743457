/*
 * Maps a bgp_peer_collector lookup row for LINQ to SQL: a byte id and a name, plus change and
 * create audit columns.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "bgp_peer_collector")]
    public class BgpPeerCollector : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The key is not database-generated, so the caller must set Id, within the TINYINT range 0
        /// to 255, before insert; two rows with the same Id conflict on the primary key.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// CreateDate is written from the object on insert, since it is not marked as generated.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
