/*
 * Maps one row of glimpse_sonar_group for LINQ to SQL with plain auto-properties and no computed
 * members. The key is generated by the database and copied back on insert. Every other mapped
 * field is compared in the update's concurrency check when it changes, except the two date
 * columns, which are never compared.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "glimpse_sonar_group")]
    public class GlimpseSonarGroup : IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 DivisionId { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "license_key", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string LicenseKey { get; set; }
        [Column(Name = "group_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 GroupFlags { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Apart from the audit contact ids, this is the only nullable field, and a null here is
        /// written as SQL NULL.
        /// </summary>
        [Column(Name = "alert_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? AlertGroupId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// This id and create_contact_id are nullable through CanBeNull's default. Unlike the date
        /// columns, they are compared in the concurrency check whenever their value changed.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }

    }
}
