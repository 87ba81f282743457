/*
 * Maps each row of the business_license_contract table to one object through Entity Framework data
 * annotations: Table picks the table and each Column attribute binds a property to a column by
 * name, so the order of the properties carries no meaning. The class holds data only and runs no
 * checks; for example, nothing here requires EndTime to fall after StartTime.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("business_license_contract")]
    public class BusinessLicenseContract : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Has no setter, so Entity Framework's conventions leave it unmapped; it returns Id
        /// widened to long, which is 0 until the row has been saved.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("contract_type_id")]
        public byte ContractTypeId { get; set; }
        
        [Column("start_time")]
        public DateTime StartTime { get; set; }
        
        [Column("end_time")]
        public DateTime EndTime { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        
        [Column("is_autorenew")]
        public bool IsAutorenew { get; set; }
        
        [Column("salesforce_id")]
        public string SalesforceId { get; set; }

        [Column("package_id")]
        public int? PackageId { get; set; }

        [Column("contract_sub_type_id")]
        public byte ContractSubTypeId { get; set; }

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
