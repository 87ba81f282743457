/*
 * Maps glimpse_provider_type rows for reading only: every setter is private, so values arrive only
 * when the mapper loads a row, and Id and CreateDate are generated by the database and refreshed
 * after insert.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "glimpse_provider_type")]
    public class GlimpseProviderType
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; private set; }

        [Column(Name = "name", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; private set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; private set; }

        /// <summary>
        /// The contact columns map NULL to a null int?, so readers must check HasValue before they
        /// use the id.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; private set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; private set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; private set; }
    }
}
