using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// bgp_peer_registry type [Table(bgp_peer_registry)]
    /// </summary>
    [Table("bgp_peer_registry")]
    public class BgpPeerRegistry : IChangeAndCreateDate
    {

		/// <summary>
		/// Id
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public Byte Id { get; set; }

		/// <summary>
		/// Name
		/// </summary>
		[Column("name")]
        public String Name { get; set; }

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
