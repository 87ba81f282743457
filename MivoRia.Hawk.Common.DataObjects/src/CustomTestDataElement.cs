/*
 * Maps a custom_test_data_element row for LINQ to SQL, with its name, type, source, format, token
 * and optional links held as columns next to the change and create audit columns. ChangeLogId is
 * not mapped and is built from Id. The database fills both Id and CreateDate on insert, and LINQ
 * to SQL reads them back. Callers therefore set the other required columns, ChangeDate among them,
 * before SubmitChanges.
 */
using System;
using MivoRia.Hawk.Common.Interfaces;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_test_data_element")]
    public class CustomTestDataElement : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Not a column: it widens the int Id to long, so a row with Id 42 reports ChangeLogId 42,
        /// and an unsaved row reports 0.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "custom_test_data_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CustomTestDataTypeId { get; set; }

        [Column(Name = "custom_test_data_source_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CustomTestDataSourceId { get; set; }

        /// <summary>
        /// With CanBeNull left at its default the column allows NULL, which maps to null rather
        /// than 0.
        /// </summary>
        [Column(Name = "custom_test_data_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CustomTestDataBitFlags { get; set; }

        [Column(Name = "insight_module_data_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? InsightModuleDataTypeId { get; set; }

        [Column(Name = "data_format", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DataFormat { get; set; }

        [Column(Name = "token", DbType = "VARCHAR(60)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Token { get; set; }

        [Column(Name = "glimpse_flex_site_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? GlimpseFlexSiteId { get; set; }

        [Column(Name = "element_object_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ElementObjectId { get; set; }

        #region change and create dates & ids
        /// <summary>
        /// ChangeDate is not generated by the database, so it must be set before insert.
        /// UpdateCheck.Never keeps it out of concurrency checks, so a changed timestamp alone never
        /// raises a conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// A value set in code is not sent on insert; the database value replaces it once
        /// SubmitChanges returns.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
        #endregion change and create dates & ids
    }
}
