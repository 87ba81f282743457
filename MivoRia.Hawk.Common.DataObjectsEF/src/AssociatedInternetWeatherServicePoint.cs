using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_internet_weather_service_point type [Table(associated_internet_weather_service_point)]
    /// </summary>
    [Table("associated_internet_weather_service_point")]
    public class AssociatedInternetWeatherServicePoint
    {
		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Int32 Id { get; set; }

		/// <summary>
		/// ObjectTypeId
		/// </summary>
		[Column("object_type_id")]
        public Byte ObjectTypeId { get; set; }

		/// <summary>
		/// ObjectId
		/// </summary>
		[Column("object_id")]
        public Int64? ObjectId { get; set; }

		/// <summary>
		/// DivisionId
		/// </summary>
		[Column("division_id")]
        public Int64 DivisionId { get; set; }

		/// <summary>
		/// ServiceId
		/// </summary>
		[Column("service_id")]
        public Int32 ServiceId { get; set; }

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
        public Int32 CreateContactId { get; set; }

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

	}
}
