using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// business_contract type [Table(business_contract)]
    /// </summary>
    [Table("business_contract")]
    public class BusinessContract : IDataObject, IChangeAndCreateDate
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
		/// StartTime
		/// </summary>
		[Column("start_time")]
        public DateTime StartTime { get; set; }

		/// <summary>
		/// EndTime
		/// </summary>
		[Column("end_time")]
        public DateTime EndTime { get; set; }

		/// <summary>
		/// Points
		/// </summary>
		[Column("points")]
        public Int64 Points { get; set; }

		/// <summary>
		/// AveragePrice
		/// </summary>
		[Column("average_price")]
        public Single AveragePrice { get; set; }

		/// <summary>
		/// OveragePrice
		/// </summary>
		[Column("overage_price")]
        public Single OveragePrice { get; set; }

		/// <summary>
		/// SalesforceId
		/// </summary>
		[Column("salesforce_id")]
        public String SalesforceId { get; set; }

		/// <summary>
		/// PricingModelId
		/// </summary>
		[Column("pricing_model_id")]
        public Byte PricingModelId { get; set; }

		/// <summary>
		/// StorageModelId
		/// </summary>
		[Column("storage_model_id")]
        public Int16 StorageModelId { get; set; }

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
