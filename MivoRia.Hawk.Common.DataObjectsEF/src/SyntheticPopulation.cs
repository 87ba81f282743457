using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_population
    /// </summary>
    [Table("synthetic_population")]
    public class SyntheticPopulation : IChangeAndCreateDate
    {
        /// <summary>
        /// 			Primary Key for table synthetic_population
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public short Id { get; set; }
        /// <summary>
        /// The short key allows at most 32767 positive ids.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// The description can also be resolved through DescriptionStringKeyId.
        /// </summary>
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// Reference id for table synthetic_population_status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Reference id for table synthetic_population_type
        /// </summary>
        [Column("synthetic_population_type_id")]
        public byte SyntheticPopulationTypeId { get; set; }
        /// <summary>
        /// Each server URL here is optional text and is not checked.
        /// </summary>
        [Column("schedule_server_url")]
        public string ScheduleServerUrl { get; set; }
        /// <summary>
        /// Plain string URL.
        /// </summary>
        [Column("log_server_url")]
        public string LogServerUrl { get; set; }
        /// <summary>
        /// Reference id for table synthetic_location
        /// </summary>
        [Column("default_synthetic_location_id")]
        public short? DefaultSyntheticLocationId { get; set; }
        /// <summary>
        /// Plain string URL.
        /// </summary>
        [Column("capture_server_url")]
        public string CaptureServerUrl { get; set; }
        /// <summary>
        /// Kept apart from CaptureServerUrl; both are optional.
        /// </summary>
        [Column("data_center_capture_server_url")]
        public string DataCenterCaptureServerUrl { get; set; }
        /// <summary>
        /// Nullable short; rows with null sort according to the rules of the query that reads them.
        /// </summary>
        [Column("order_number")]
        public short? OrderNumber { get; set; }
        /// <summary>
        /// Reference id for table synthetic_population
        /// </summary>
        [Column("backup_id")]
        public short? BackupId { get; set; }
        /// <summary>
        /// Required by IChangeAndCreateDate and non-nullable.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
