/*
 * Maps each row of associated_internet_weather_license_selective, holding a license quantity, an
 * ISP flag and a region list stored as one string for a business license contract. The database
 * generates Id and CreateDate on insert. The change fields come from the caller and are excluded
 * from conflict checks. ChangeLogId returns the key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_internet_weather_license_selective")]
    public class AssociatedInternetWeatherLicenseSelective : IDataObject, IChangeAndCreateDate
    {
        #region Public Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "business_license_contract_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 BusinessLicenseContractId { get; set; }

        /// <summary>
        /// TINYINT held in byte, so the quantity ranges from 0 to 255.
        /// </summary>
        [Column(Name = "license_quantity", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte LicenseQuantity { get; set; }

        /// <summary>
        /// The blank line below does not detach the attribute. It still applies to IspEnabled, the
        /// next declaration.
        /// </summary>
        [Column(Name = "isp_enabled", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]

        public bool IspEnabled { get; set; }
        /// <summary>
        /// No DbType is given, so LINQ to SQL infers the column type from the string property. The
        /// column is required, so the value must not be null when written. Nothing here parses or
        /// checks the text it holds.
        /// </summary>
        [Column(Name = "denormalized_region_ids", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedRegionIds { get; set; }
        
        /// <summary>
        /// Set by the caller, since only Id and CreateDate are read back after insert.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        /// <inheritdoc />
        public long ChangeLogId => Id;
        #endregion
    }
}
