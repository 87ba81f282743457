using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{

    /// <summary>
    ///   A row in the glimpse_provider_product table.
    /// </summary>
    [Table(Name = "glimpse_provider_product")]
    public class GlimpseProviderProduct
    {

        /// <summary>
        ///   Gets or sets the value of the ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"id", DbType = @"INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        ///   Gets or sets the value of the PROVIDER_ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"provider_id", DbType = @"INT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int ProviderId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the PROVIDER_TYPE_ID column,
        ///   or 0 if the column in null.
        /// </summary>
        [Column(Name = @"provider_type_id", DbType = @"INT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int ProviderTypeId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the NAME column.
        /// </summary>
        [Column(Name = @"name", DbType = @"NVARCHAR(255)",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        ///   Gets or sets the value of the DENORMALIZED_HOSTS column.
        /// </summary>
        [Column(Name = @"denormalized_hosts", DbType = @"VARCHAR(1024)",
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedHosts { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CHANGE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"change_date", DbType = @"DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CHANGE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"change_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CREATE_DATE column,
        ///   or the earliest representable DateTime if the column in null.
        /// </summary>
        [Column(Name = @"create_date", DbType = @"DATETIME", CanBeNull = false,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        ///   Gets or sets the value of the CREATE_CONTACT_ID column.
        /// </summary>
        [Column(Name = @"create_contact_id", DbType = @"INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
