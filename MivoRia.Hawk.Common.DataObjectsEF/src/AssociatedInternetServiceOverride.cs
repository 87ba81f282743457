using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_internet_service_override type [Table(associated_internet_service_override)]
    /// </summary>
    [Table("associated_internet_service_override")]
    public class AssociatedInternetServiceOverride : IDataObject, IChangeAndCreateDate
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
        public Int16 Id { get; set; }

		/// <summary>
		/// InternetServiceOverrideId
		/// </summary>
		[Column("internet_service_override_id")]
        public Int32 InternetServiceOverrideId { get; set; }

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

	}
}
