/*
 * Maps rows of report_endpoint_group_billing_month to a class marked with the local Keyless
 * attribute and having no key property. Its only logic is in the ReportInterval setter, which
 * normalizes every assigned timestamp to the start of its hour.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_endpoint_group_billing_month")]
    [Keyless]
    public class ReportEndpointGroupBillingMonth
    {
        /// <summary>
        /// Backing field for ReportInterval; it is assigned only through the setter, so it holds
        /// hour-truncated values.
        /// </summary>
        private DateTime _reportInterval;

        [Column("report_interval")]
        public DateTime ReportInterval { get => _reportInterval; set => _reportInterval = value.Date.AddHours(value.Hour);}
        [Column("sonar_group_id")]
        public int SonarGroupId { get; set; }
        [Column("contract_id")]
        public int? ContractId { get; set; }
        [Column("division_id")]
        public int DivisionId { get; set; }
        [Column("count_unique_endpoints")]
        public int CountUniqueEndpoints { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        [Column("nprobe_installations")]
        public int NProbeInstallations { get; set; }
    }
}
