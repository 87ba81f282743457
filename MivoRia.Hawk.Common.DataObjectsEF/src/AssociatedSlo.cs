using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_slo type [Table(associated_slo)]
    /// </summary>
    [Table("associated_slo")]
    public class AssociatedSlo
    {
		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Int64 Id { get; set; }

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
		/// StatusTypeId
		/// </summary>
		[Column("status_type_id")]
        public Byte StatusTypeId { get; set; }

		/// <summary>
		/// SloId
		/// </summary>
		[Column("slo_id")]
        public Int32 SloId { get; set; }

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
