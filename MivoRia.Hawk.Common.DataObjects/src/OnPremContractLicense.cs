/*
 * Maps one onprem_contract_license row, which records the licensed, available and active agent
 * counts and a unit price for a business license contract, a package and an agent type. Id and
 * CreateDate are filled in by the database on insert and synced back, while the caller must set
 * ChangeDate. ChangeLogId returns the Id as a long.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "onprem_contract_license")]
    public class OnPremContractLicense : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region IDataObject

        public long ChangeLogId { get { return Id; } }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "business_license_contract_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int BusinessLicenseContractId { get; set; }

        [Column(Name = "package_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long PackageId { get; set; }

        [Column(Name = "onprem_agent_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte OnPremAgentTypeId { get; set; }

        /// <summary>
        /// All three counts are SMALLINT, so each must fit in -32768 to 32767, and nothing in this
        /// class relates them to one another.
        /// </summary>
        [Column(Name = "available_quantity", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short AvailableQuantity { get; set; }

        [Column(Name = "licensed_quantity", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short LicensedQuantity { get; set; }

        [Column(Name = "active_agents", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ActiveAgents { get; set; }

        /// <summary>
        /// DECIMAL(8,2) keeps two decimal places and six digits before the point, so the largest
        /// price the column can store is 999999.99.
        /// </summary>
        [Column(Name = "price_per_unit", DbType = "DECIMAL(8,2)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public double PricePerUnit { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// The contact ids are nullable and, like the dates, are excluded from the concurrency
        /// check.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
