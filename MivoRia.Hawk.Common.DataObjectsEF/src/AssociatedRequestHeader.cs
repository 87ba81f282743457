using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_request_header type [Table(associated_request_header)]
    /// </summary>
    [Table("associated_request_header")]
    public class AssociatedRequestHeader : IDataObject, IChangeAndCreateDate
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
        public Int64 ObjectId { get; set; }

		/// <summary>
		/// RequestHeaderTypeId
		/// </summary>
		[Column("request_header_type_id")]
        public Byte RequestHeaderTypeId { get; set; }

		/// <summary>
		/// HeaderName
		/// </summary>
		[Column("header_name")]
        public String HeaderName { get; set; }

		/// <summary>
		/// RequestValue
		/// </summary>
		[Column("request_value")]
        public String RequestValue { get; set; }

		/// <summary>
		/// ChildHostPattern
		/// </summary>
		[Column("child_host_pattern")]
        public String ChildHostPattern { get; set; }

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
