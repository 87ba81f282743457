using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_stack_map_mapped_service_geo_filter type [Table(associated_stack_map_mapped_service_geo_filter)]
    /// </summary>
    [Table("associated_stack_map_mapped_service_geo_filter")]
    public class AssociatedStackMapMappedServiceGeoFilter : IDataObject, ICreateDate
    {
        /// <summary>
        /// ChangeLogId is a special ID that is the name of the PK on the table
        /// </summary>
        public Int64 ChangeLogId => Id;

		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Int32 Id { get; set; }

		/// <summary>
		/// StackMapMappedServiceId
		/// </summary>
		[Column("stack_map_mapped_service_id")]
        public Int32 StackMapMappedServiceId { get; set; }

		/// <summary>
		/// InternetServiceRegionId
		/// </summary>
		[Column("internet_service_region_id")]
        public Byte? InternetServiceRegionId { get; set; }

		/// <summary>
		/// CountryId
		/// </summary>
		[Column("country_id")]
        public Int16? CountryId { get; set; }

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

	}
}
