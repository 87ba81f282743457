using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// benchmark_index type [Table(benchmark_index)]
    /// </summary>
    [Table("benchmark_index")]
    public class BenchmarkIndex : IDataObject, IChangeAndCreateDate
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
		/// DivisionId
		/// </summary>
		[Column("division_id")]
        public Int32 DivisionId { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column("name")]
        public String Name { get; set; }

		/// <summary>
		/// Description
		/// </summary>
		[Column("description")]
        public String Description { get; set; }

		/// <summary>
		/// StatusTypeId
		/// </summary>
		[Column("status_type_id")]
        public Byte StatusTypeId { get; set; }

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

		/// <summary>
		/// NumberOfTests
		/// </summary>
		[NotMapped]
        public Int32? NumberOfTests { get; set; }
	}
}
