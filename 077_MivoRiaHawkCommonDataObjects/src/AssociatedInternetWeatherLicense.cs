/*
 * Maps each row of associated_internet_weather_license, tying a business license contract to an
 * internet service type and region with a status. The database generates Id and CreateDate on
 * insert. ChangeDate and the contact ids are written from the object and excluded from conflict
 * checks. ChangeLogId, declared last, widens the short key to long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.ComponentModel;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_internet_weather_license")]
    public class AssociatedInternetWeatherLicense : IDataObject, IChangeAndCreateDate
    {
        #region Public Properties
        /// <summary>
        /// SMALLINT key held in Int16, so ChangeLogId values stay within Int16 range despite the
        /// long return type.
        /// </summary>
        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public Int16 Id { get; set; }

        [Column(Name = "business_license_contract_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 BusinessLicenseContractId { get; set; }

        /// <summary>
        /// Type and region are both TINYINT held in byte, each limited to 0 to 255.
        /// </summary>
        [Column(Name = "internet_service_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte InternetServiceTypeId { get; set; }

        [Column(Name = "internet_service_region_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte InternetServiceRegionId { get; set; }

        /// <summary>
        /// DefaultValue((byte)0) only records metadata. A new instance holds 0 because that is the
        /// byte default, not because of the attribute.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        /// <summary>
        /// Not database generated, so the caller sets it for inserts and updates.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        /// <inheritdoc />
        public long ChangeLogId => Id;
        #endregion
    }
}
