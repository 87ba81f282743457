using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_internet_weather_service_selective type [Table(associated_internet_weather_service_selective)]
    /// </summary>
    [Table("associated_internet_weather_service_selective")]
    public class AssociatedInternetWeatherServiceSelective : IDataObject, IChangeAndCreateDate
    {

		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Int32 Id { get; set; }

		/// <summary>
		/// BusinessLicenseContractId
		/// </summary>
		[Column("business_license_contract_id")]
        public Int32 BusinessLicenseContractId { get; set; }

		/// <summary>
		/// InternetServiceId
		/// </summary>
		[Column("internet_service_id")]
        public Int16 InternetServiceId { get; set; }

		/// <summary>
		/// StatusTypeId
		/// </summary>
		[Column("status_type_id")]
        public Byte StatusTypeId { get; set; }

		/// <summary>
		/// CreateDate
		/// </summary>
		[Column("create_date")]
        public DateTime CreateDate { get; set; }

		/// <summary>
		/// CreateContactId
		/// </summary>
		[Column("create_contact_id")]
        public Int32? CreateContactId { get; set; }

		/// <summary>
		/// ChangeDate
		/// </summary>
		[Column("change_date")]
        public DateTime ChangeDate { get; set; }

		/// <summary>
		/// ChangeContactId
		/// </summary>
		[Column("change_contact_id")]
        public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// ChangeLogId is a special ID that is the name of the PK on the table
		/// </summary>
		public Int64 ChangeLogId => Id;
	}
}
