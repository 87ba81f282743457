/*
 * Entity Framework mapping of internet_service_region rows, keyed by a database-generated byte
 * identity. Each row has a name, a description and audit stamps, exposed through IDataObject and
 * IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Internet Service Region
    /// </summary>
    [Table("internet_service_region")]
    public class InternetServiceRegion : IDataObject, IChangeAndCreateDate
    {
        #region Constructor

        public InternetServiceRegion()
        {
        }

        #endregion

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        #region Change/Created tracking

        /// <summary>
        /// These three properties carry no [Column] attribute, unlike the fields above, so their
        /// column names are not fixed in this class.
        /// </summary>
        public DateTime ChangeDate { get; set; }
        public int? ChangeContactId { get; set; }
        public int? CreateContactId { get; set; }
        /// <summary>
        /// The byte Id widens to long; with no setter, this value is derived, not stored.
        /// </summary>
        public long ChangeLogId => Id;

        #endregion        
    }
}
