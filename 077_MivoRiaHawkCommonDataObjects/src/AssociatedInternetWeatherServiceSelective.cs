/*
 * Maps each row of associated_internet_weather_service_selective, enabling or disabling one
 * internet service for a business license contract through a status id. The database generates Id
 * and CreateDate on insert. The change fields are written from the object. ChangeLogId returns the
 * int key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_internet_weather_service_selective")]
    public class AssociatedInternetWeatherServiceSelective : IDataObject, IChangeAndCreateDate
    {
        #region Public Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "business_license_contract_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 BusinessLicenseContractId { get; set; }

        /// <summary>
        /// short matches the SMALLINT column, so service ids range from -32768 to 32767.
        /// </summary>
        [Column(Name = "internet_service_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short InternetServiceId { get; set; }

        /// <summary>
        /// Checked for conflicts only when changed, like the two link ids above.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Not generated, so the caller writes it. Changes to it never raise a conflict.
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
