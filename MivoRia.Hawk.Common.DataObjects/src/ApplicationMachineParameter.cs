/*
 * Maps one row of the application_machine_parameter table for LINQ to SQL. Each row links a
 * machine id and a parameter id to a status byte and an optional text value of up to 1024
 * characters. Change and creation audit columns complete the row.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "application_machine_parameter")]
    public class ApplicationMachineParameter : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The database assigns the key, and AutoSync.OnInsert copies it back into the object after
        /// an insert, so it stays 0 until then.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// WhenChanged adds this column to the optimistic concurrency check of an update only when
        /// its value was modified.
        /// </summary>
        [Column(Name = "application_machine_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ApplicationMachineId { get; set; }

        [Column(Name = "application_parameter_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ApplicationParameterId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// CanBeNull is not set to false, so null maps to SQL NULL.
        /// </summary>
        [Column(Name = "parameter_value", DbType = "VARCHAR(1024)" , UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterValue { get; set; }

        /// <summary>
        /// Never keeps the audit columns out of every concurrency comparison.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The creation date is generated by the database and read back after insert, so a value
        /// set here is not the one stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
