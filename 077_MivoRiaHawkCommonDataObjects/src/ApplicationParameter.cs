/*
 * Maps one row of the application_parameter table to an object for LINQ to SQL. Each property is
 * bound to a column by its attribute. The database assigns the id and the create date on insert,
 * and both are read back into the object afterwards. The descriptive columns are checked for
 * concurrency conflicts only when they have been changed, while the change and create audit
 * columns never take part in that check. MinValue, MaxValue and RegexValidation are plain nullable
 * columns, and no code here applies them to ParameterValue.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Application Parameter.
    /// </summary>
    [Table(Name = "application_parameter")]
    public class ApplicationParameter : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The database generates the key, and AutoSync.OnInsert copies the new value into Id after
        /// SubmitChanges, so any value set before insert is ignored.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "application_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ApplicationTypeId { get; set; }

        [Column(Name = "parameter_key", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterKey { get; set; }

        [Column(Name = "parameter_description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterDescription { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "application_parameter_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApplicationParameterTypeId { get; set; }

        [Column(Name = "parameter_value", DbType = "VARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterValue { get; set; }

        [Column(Name = "min_value", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MinValue { get; set; }

        [Column(Name = "max_value", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MaxValue { get; set; }

        [Column(Name = "regex_validation", DbType = "NVARCHAR(256)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexValidation { get; set; }

        /// <summary>
        /// This value is not database-generated, so the caller must set it; a default DateTime
        /// (year 1) is below the range of a SQL Server DATETIME column.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// IsDbGenerated keeps this value out of the insert statement, and AutoSync.OnInsert loads
        /// the server's value back afterwards.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
