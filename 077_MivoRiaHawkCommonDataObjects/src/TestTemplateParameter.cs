/*
 * Maps one row of test_template_parameter for LINQ to SQL, one property per column, and exposes
 * the key as a long through ChangeLogId for IDataObject.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_template_parameter")]
    public class TestTemplateParameter : IDataObject
    {
        /// <summary>
        /// Widens the int key to long, so Id 42 yields 42L; a new object's Id stays 0 until the
        /// database assigns it.
        /// </summary>
        public long ChangeLogId => this.Id;

        /// <summary>
        /// IsDbGenerated with AutoSync.OnInsert leaves id out of the INSERT and copies the new
        /// value back into Id afterwards.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "display_name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string DisplayName { get; set; }

        [Column(Name = "macro_name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string MacroName { get; set; }

        [Column(Name = "test_template_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int TestTemplateId { get; set; }

        [Column(Name = "default_value", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// When ChangeDate is modified, WhenChanged puts its original value in the UPDATE's WHERE
        /// clause, so a change made meanwhile by someone else raises a conflict; the Never columns
        /// below are not checked.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public int? CreateContactId { get; set; }
    }
}
