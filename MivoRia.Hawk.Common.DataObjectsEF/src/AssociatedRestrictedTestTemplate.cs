using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// associated_restricted_test_template type [Table(associated_restricted_test_template)]
    /// </summary>
    [Table("associated_restricted_test_template")]
    public class AssociatedRestrictedTestTemplate : IDataObject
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
		/// TestTemplateId
		/// </summary>
		[Column("test_template_id")]
        public Int32 TestTemplateId { get; set; }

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
