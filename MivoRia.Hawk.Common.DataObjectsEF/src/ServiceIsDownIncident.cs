/*
 * Maps a service_isdown_incident row that describes an outage incident for a named service:
 * incident ids and type, affected components, several URLs, a title and description, resolved and
 * user-generated switches, the incident's own created, updated and resolved times, an incident
 * status, and a status code with change and create dates. Unlike the other entities here, it
 * derives from BaseVersionedDataAutoMember and marks every property with AutoMember.
 */
using MivoRia.Common.Core.IO;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("service_isdown_incident")]
    public class ServiceIsDownIncident: BaseVersionedDataAutoMember
    {
        [AutoMember]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [AutoMember]
        [Column("incident_id")]
        public int IncidentId { get; set; }

        [AutoMember]
        [Column("incident_type_id")]
        public byte IncidentTypeId { get; set; }

        [AutoMember]
        [Column("service_name")]
        public string ServiceName { get; set; }

        [AutoMember]
        [Column("components_affected")]
        public string ComponentsAffected { get; set; }

        [AutoMember]
        [Column("isdown_url")]
        public string IsDownUrl { get; set; }

        [AutoMember]
        [Column("service_status_url")]
        public string ServiceStatusUrl { get; set; }

        [AutoMember]
        [Column("url")]
        public string Url { get; set; }

        [AutoMember]
        [Column("title")]
        public string Title { get; set; }

        [AutoMember]
        [Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// The property names IsResolved and IsUserGenerated differ from their columns resolved and
        /// user_generated, and the Column attributes bind them.
        /// </summary>
        [AutoMember]
        [Column("resolved")]
        public bool IsResolved { get; set; }

        [AutoMember]
        [Column("user_generated")]
        public bool IsUserGenerated { get; set; }

        /// <summary>
        /// CreatedAt and UpdatedAt are separate from CreateDate and ChangeDate further down;
        /// ResolvedAt is the only nullable time, so an unresolved incident can leave it null.
        /// </summary>
        [AutoMember]
        [Column("created_at")]
        public DateTime CreatedAt { get; set; }

        [AutoMember]
        [Column("resolved_at")]
        public DateTime? ResolvedAt { get; set; }

        [AutoMember]
        [Column("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [AutoMember]
        [Column("incident_status_id")]
        public byte IncidentStatusId { get; set; }

        [AutoMember]
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [AutoMember]
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [AutoMember]
        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
   
}
