/*
 * Maps each incident row for LINQ to SQL and exposes it through IDataObject and
 * IChangeAndCreateDate, with a lazily loaded Division resolved from DivisionId. ChangeLogId simply
 * returns Id, so code working through the interface reads the same database-generated key.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "incident")]
    public class Incident : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Holds the Division, loaded on first access of the Division property when deferred
        /// loading is on; it stays a default struct until then.
        /// </summary>
        private EntityRef<Division> _divisionRef = default(EntityRef<Division>);
        /// <summary>
        /// Returns Id, so a new Incident reads 0 until SubmitChanges inserts the row and
        /// AutoSync.OnInsert fills Id in.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #region Properties

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int64 Id { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 DivisionId { get; set; }

        /// <summary>
        /// Without OtherKey, DivisionId is matched to the primary key of Division.
        /// </summary>
        [Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
        public Division Division
        {
            get { return this._divisionRef.Entity; }
            set { this._divisionRef.Entity = value; }
        }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Description { get; set; }

        [Column(Name = "ticket_id", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String TicketId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId { get; set; }

        [Column(Name = "start_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime StartTime { get; set; }

        [Column(Name = "end_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? EndTime { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Both contact ids are kept out of concurrency checks, as the dates are, whereas
        /// GlimpseUserAgentDetailType and HostCollectionBlacklist check theirs when changed.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        /// <summary>
        /// Generated by the database, so the INSERT omits it and any value set in code is
        /// overwritten when AutoSync.OnInsert reads the stored date back; ChangeDate has no such
        /// flag and must be set by the caller.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        #endregion
    }
}
