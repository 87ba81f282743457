/*
 * Entity Framework mapping of internet_service_type rows: a byte-keyed type with a name, a
 * description, a category id and a custom flag. It is exposed as IDataObject with
 * IChangeAndCreateDate stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Internet Service Type
    /// </summary>
    [Table("internet_service_type")]
    public class InternetServiceType : IDataObject, IChangeAndCreateDate
    {
        #region Constructor

        public InternetServiceType()
        {
        }
        #endregion

        #region mapping

        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Byte key: generated ids can go no higher than 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("internet_service_category_id")]
        public byte InternetServiceCategoryId { get; set; }

        [Column("is_custom")]
        public bool IsCustom { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// ChangeDate and the two contact ids below have no [Column] attribute, so, unlike the
        /// mapped fields above, no column name is set for them in this class.
        /// </summary>
        public DateTime ChangeDate { get; set; }

        public int? ChangeContactId { get; set; }

        public int? CreateContactId { get; set; }

        #endregion
    }
}
