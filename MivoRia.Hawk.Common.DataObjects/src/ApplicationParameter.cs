/*
 * Maps application_parameter rows for LINQ to SQL through IChangeAndCreateDate. Each row holds a
 * key, a description, a value and optional limits, and belongs to one application type. Only the
 * Column attributes act here: the min, max and regex columns are stored and loaded as given, and
 * no code in this class checks ParameterValue against them.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    using Interfaces.DataObjects;

    [Table(Name = "application_parameter")]
    public class ApplicationParameter : IChangeAndCreateDate
    {
        #region IChangeAndCreateDate Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "application_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ApplicationTypeId { get; set; }
        /// <summary>
        /// Key, description and value are VARCHAR rather than NVARCHAR, so they hold non-Unicode
        /// text. ParameterKey allows 128 characters and ParameterDescription 255, and both are not
        /// null.
        /// </summary>
        [Column(Name = "parameter_key", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterKey { get; set; }
        [Column(Name = "parameter_description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterDescription { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "application_parameter_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApplicationParameterTypeId { get; set; }
        /// <summary>
        /// No CanBeNull is given, so ParameterValue may be null, unlike the key and description.
        /// </summary>
        [Column(Name = "parameter_value", DbType = "VARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterValue { get; set; }
        /// <summary>
        /// Both bounds are nullable BIGINT, so either can be stored without the other, for example
        /// MinValue 1 with MaxValue null.
        /// </summary>
        [Column(Name = "min_value", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MinValue { get; set; }
        [Column(Name = "max_value", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MaxValue { get; set; }
        /// <summary>
        /// The only NVARCHAR column in this table; it holds up to 256 characters and may be null.
        /// </summary>
        [Column(Name = "regex_validation", DbType = "NVARCHAR(256)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexValidation { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
