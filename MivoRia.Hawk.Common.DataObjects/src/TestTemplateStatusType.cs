using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Represents a test template status.
    /// </summary>
    [Table(Name = "test_template_status_type")]
    public class TestTemplateStatusType : IDataObject
    {
        /// <summary>
        /// Widens the byte key to long for change logging.
        /// </summary>
        public long ChangeLogId => Id;

        #region BaseDataObject implementation
        /// <summary>
        ///   The unique ID for the status type.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id
        { get; set; }

        #endregion

        /// <summary>
        /// The unique name for the status type.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            // Limited to 32 characters by the column type and must not be null.
            get;
            set;
        }

        /// <summary>
        /// The description for the status type.
        /// </summary>
        [Column(Name = "description", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            // Unlike other lookup tables here, the description is required.
            get;
            set;
        }

        /// <summary>
        ///  The create date.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            // Filled by the database on insert; any value set in code is replaced by the
            // read-back.
            get;
            set;
        }

    }
}
