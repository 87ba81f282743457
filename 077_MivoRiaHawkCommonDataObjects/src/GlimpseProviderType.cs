using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{

    /// <summary>
    ///   A row in the glimpse_provider_type table.
    /// </summary>
    /// <remarks>
    ///   All fields in this class are read-only.  All changes
    ///   should be saved manually via procedures on the stored server.
    /// </remarks>
    [Table(Name = "glimpse_provider_type")]
    public class GlimpseProviderType
    {

        /// <summary>
        ///   Gets the value of the ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"id", DbType = @"INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; private set; }
        
        /// <summary>
        ///   Gets the value of the NAME column,
        ///   or null if the column in null.
        /// </summary>
        [Column(Name = @"name", DbType = @"NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; private set; }
        
        /// <summary>
        ///   Gets the value of the CHANGE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"change_date", DbType = @"DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; private set; }
        
        /// <summary>
        ///   Gets the value of the CHANGE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"change_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; private set; }
        
        /// <summary>
        ///   Gets the value of the CREATE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"create_date", DbType = @"DATETIME", CanBeNull = false,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; private set; }
        
        /// <summary>
        ///   Gets the value of the CREATE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"create_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; private set; }
    }
}
