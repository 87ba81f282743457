using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to internet_service_details, the identifying values for a service. The
    /// identity_type_id column name ends with a space, and the mapping sends that name to the
    /// database exactly as written.
    /// </summary>
    [Table(Name = "internet_service_details")]
    public class InternetServiceDetails : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Uses the generated int Id, so the value is 0 before the insert.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                // Widens the int Id to long for the change log key.
                return Id;
            }
        }

        /// <summary>
        /// [FK CustomInternetService] ID of the Custom Internet Service ID associated with this Internet Service Details
        /// </summary>
        [Column(Name = "custom_internet_service_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CustomInternetServiceId { get; set; }

        /// <summary>
        /// ID of the Internet Service Detail as data object
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// [FK Identity]ID of the Identity associated with this Internet Service Details
        /// </summary>
        [Column(Name = "identity_type_id ", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte IdentityTypeId { get; set; }

        /// <summary>
        /// Identity of the Internet Service Detail
        /// </summary>
        [Column(Name = "identity", DbType = "VARCHAR(MAX)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Identity { get; set; }

        /// <summary>
        /// [FK Status] Status of Internet Service as data object
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// [FK InternetService] ID of the Internet Service associated with this Internet Service Details
        /// </summary>
        [Column(Name = "internet_service_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? InternetServiceId { get; set; }

        /// <summary>
        /// The date on which this data object was created.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact who created this Internet Service Details as data object.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// The date on which this data object was last changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact who last changed this Internet Service Details as data object
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
    }
}
