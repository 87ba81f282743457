/*
 * Maps a client_agreement row for LINQ to SQL: the name, email and IP address recorded for a
 * client, plus creation audit values. The Client navigation loads lazily through _clientRef by
 * matching ClientId. ChangeLogId passes Id on as a long for the IDataObject contract.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "client_agreement")]
    public class ClientAgreement : IDataObject, ICreateDate
    {
        /// <summary>
        /// Empty until LINQ to SQL loads it or Client is assigned. The Association writes to this
        /// field directly, bypassing the Client setter.
        /// </summary>
        private EntityRef<Client> _clientRef;

        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "client_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public int ClientId { get; set; }

        [Association(Storage = "_clientRef", ThisKey = "ClientId")]
        public Client Client
        {
            get { return _clientRef.Entity; }
            set { _clientRef.Entity = value; }
        }

        [Column(Name = "first_name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string FirstName { get; set; }

        [Column(Name = "last_name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string LastName { get; set; }

        [Column(Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string Email { get; set; }

        /// <summary>
        /// This is the only non-key column that is checked on update, and only when its value has
        /// changed. All the others are UpdateCheck.Never.
        /// </summary>
        [Column(Name = "ip_address", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string IpAddress { get; set; }

        /// <summary>
        /// Not database-generated and not nullable, so the caller must set it before insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
