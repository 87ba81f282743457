/*
 * Maps one row of the associated_internet_service_override table for LINQ to SQL, linking an
 * override id to an internet service id with a status. The database generates the key and both
 * dates on insert, and LINQ to SQL reads them back afterwards, so dates set on the object before
 * an insert are not written. ChangeLogId exposes the SMALLINT key as a long for the IDataObject
 * contract.
 */
#region Imports

using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_internet_service_override")]
    public class AssociatedInternetServiceOverride : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Widens the short key, so Id 42 gives 42L; it reads 0 until an insert syncs the generated
        /// key.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public short Id { get; set; }

        /// <summary>
        /// Both link columns use UpdateCheck.Never, so they are left out of the optimistic
        /// concurrency check and a concurrent edit to them alone raises no change conflict.
        /// </summary>
        [Column(Name = "internet_service_override_id", DbType = "INT", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public int InternetServiceOverrideId { get; set; }

        [Column(Name = "internet_service_id", DbType = "SMALLINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public short InternetServiceId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
    }
}
