/*
 * Entity Framework mapping of internet_weather_config rows. Each row points at one object through
 * a type byte and a long id, with a status byte and change and create stamps for
 * IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Internet Weather Configuration, currently holds only websites with deployment type of 'website'
    /// </summary>
    [Table("internet_weather_config")]
    public class InternetWeatherConfig : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            // Computed from Id with no setter, so this is not a stored field of its own.
            get
            {
                return Id;
            }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Read together with ObjectId: the pair names the configured object, since the id alone
        /// does not say which kind of object it is.
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
