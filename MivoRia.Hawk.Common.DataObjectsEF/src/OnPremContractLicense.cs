/*
 * Maps onprem_contract_license. Each row ties a business license contract id to a package id and
 * an on-prem agent type. It records available and licensed quantities, the active agent count, a
 * unit price and change/create audit fields. ChangeLogId is derived from the int Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("onprem_contract_license")]
    public class OnPremContractLicense : IDataObject, IChangeAndCreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("business_license_contract_id")]
        public int BusinessLicenseContractId { get; set; }

        /// <summary>
        /// PackageId is a long, wider than the int contract id beside it.
        /// </summary>
        [Column("package_id")]
        public long PackageId { get; set; }

        [Column("onprem_agent_type_id")]
        public byte OnPremAgentTypeId { get; set; }

        /// <summary>
        /// AvailableQuantity, LicensedQuantity and ActiveAgents are shorts, so each lies between
        /// -32768 and 32767.
        /// </summary>
        [Column("available_quantity")]
        public short AvailableQuantity { get; set; }

        [Column("licensed_quantity")]
        public short LicensedQuantity { get; set; }

        [Column("active_agents")]
        public short ActiveAgents { get; set; }

        /// <summary>
        /// A non-nullable double, defaulting to 0 on a new instance.
        /// </summary>
        [Column("price_per_unit")]
        public double PricePerUnit { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Returns Id as long, so 1001 gives 1001. Having no setter, it is not mapped.
        /// </summary>
        public long ChangeLogId 
        { 
            get
            {
                return this.Id;
            }            
        }
    }
}
