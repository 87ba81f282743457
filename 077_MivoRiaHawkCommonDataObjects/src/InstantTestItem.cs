using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to instant_test_item, one row for each location a test runs from. Id is not generated
    /// by the database here, so the caller must assign a unique value before insert.
    /// </summary>
    [Table(Name="instant_test_item")]
    public class InstantTestItem : IDataObject, ICreateDate
    {
        /// <summary>
        /// Left as the default struct, so the parent test is resolved through InstantTestId.
        /// </summary>
        private EntityRef<InstantTest> _instantTestRef;

        /// <summary>
        /// Uses the caller-assigned Id, so the change log key is known even before the insert.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// [PK]/[FK] Unique ID for this data object
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = false)]
        public long Id { get; set; }

        /// <summary>
        /// [FK] The instant test object associated with instant test item.
        /// </summary>
        [Column(Name = "instant_test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)] 
        public long InstantTestId { get; set; }

        /// <summary>
        /// [FK] The instant test object associated with instant test item.
        /// </summary> 
        [Association(Storage = "_instantTestRef", ThisKey = "InstantTestId", IsForeignKey = true)]
        public InstantTest InstantTest
        {
            // Resolves the parent test from InstantTestId, which cannot be null in the mapping.
            get { return _instantTestRef.Entity; }
            // Assigning a parent test here goes through the reference and ties this item to that
            // test.
            set { _instantTestRef.Entity = value; }
        }

        /// <summary>
        /// [FK Synthetic Location] Synthetic location associated with instant test.
        /// </summary>
        [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short SyntheticLocationId { get; set; }
        
        /// <summary>
        /// [FK Status] Unique key associated with this entity's status.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The date on which this data object was created.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// [FK Contact] Contact who created this instant test item.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
        
        /// <summary>
        /// The date the instant test item was last changed
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Only sets up the parent reference. Id, InstantTestId and SyntheticLocationId must all be
        /// set by the caller.
        /// </summary>
        public InstantTestItem()
        {
            // Stays at the default reference until InstantTest is set or loaded.
            _instantTestRef = default(EntityRef<InstantTest>);
        }
    }
}
