/*
 * Maps one row of the application_check table for LINQ to SQL through attributes on
 * auto-properties. ChangeLogId is the only logic, and it widens the int key to long. The Column
 * attributes set each property's column, SQL type and nullability, and how it takes part in
 * optimistic concurrency. Most fields are compared in the update's WHERE clause only when their
 * value has changed. The change and create audit columns are never compared.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "application_check")]
    public class ApplicationCheck : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the 32-bit Id to long, so an Id of 42 yields 42L. It reads zero until an insert
        /// has synced the generated key back.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// The database assigns this key on insert, and AutoSync.OnInsert copies it back into the
        /// object. A value set here before an insert is not sent, because LINQ to SQL leaves
        /// database-generated columns out of the INSERT.
        /// </summary>
        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }
        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
        /// <summary>
        /// Along with Message, this is one of only two nullable fields outside the audit contact
        /// ids, so a null here is stored as SQL NULL.
        /// </summary>
        [Column(Name = "partition_type_bit_flags", DbType = "smallint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PartitionTypeBitFlags { get; set; }
        [Column(Name = "object_id", DbType = "bigint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId { get; set; }
        [Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "email", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Email { get; set; }

        [Column(Name = "message", DbType = "nvarchar(2048)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Message { get; set; }
        [Column(Name = "application_check_flags", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ApplicationCheckFlags { get; set; }
        [Column(Name = "reminder_frequency_minutes", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ReminderFrequencyMinutes { get; set; }
        [Column(Name = "check_trigger_frequency_minutes", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 CheckTriggerFrequencyMinutes { get; set; }

        [Column(Name = "data_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DataTypeId { get; set; }
        [Column(Name = "max_observations", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 MaxObservations { get; set; }
        [Column(Name = "min_observations", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 MinObservations { get; set; }
        [Column(Name = "max_history_minutes", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 MaxHistoryMinutes { get; set; }
        [Column(Name = "min_history_minutes", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 MinHistoryMinutes { get; set; }
        /// <summary>
        /// SQL real maps to System.Single, a 32-bit float, so stored values keep about seven
        /// significant digits.
        /// </summary>
        [Column(Name = "threshold", DbType = "real", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public System.Single Threshold { get; set; }
        [Column(Name = "trigger_operator_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TriggerOperatorTypeId { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the concurrency check. A row whose
        /// change_date was altered elsewhere can still be updated without a conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// This column is not marked as database-generated, so the value set in code is inserted.
        /// AutoSync.OnInsert then makes LINQ to SQL reload it after the insert, so the property
        /// ends up holding whatever the row actually stores.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
    }

}
