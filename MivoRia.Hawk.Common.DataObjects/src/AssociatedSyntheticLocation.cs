/*
 * Maps a row of associated_synthetic_location, linking an object given by ObjectTypeId and
 * ObjectId to a synthetic location. SyntheticLocationId is the foreign key, and the
 * SyntheticLocation property follows it through an EntityRef that LINQ to SQL loads on demand.
 * Only creation is audited: Id and CreateDate come from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region AssociatedSyntheticLocation Table

    [Table(Name = "associated_synthetic_location")]
    public class AssociatedSyntheticLocation : IDataObject, ICreateDate
    {
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id",
                DbType = "INT",
                IsPrimaryKey = true,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert)]
        public Int32 Id
        { get; set; }

        [Column(Name = "object_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId
        { get; set; }

        [Column(Name = "object_id",
                DbType = "BIGINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId
        { get; set; }

        /// <summary>
        /// SMALLINT maps to Int16, so only ids from -32768 to 32767 fit. The value must match a
        /// SyntheticLocation key for the association to resolve.
        /// </summary>
        [Column(Name = "synthetic_location_id",
                DbType = "SMALLINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16 SyntheticLocationId
        { get; set; }

        /// <summary>
        /// With no OtherKey given, LINQ to SQL matches SyntheticLocationId against the primary key
        /// of SyntheticLocation. Reading the property triggers the load when the instance came from
        /// a DataContext.
        /// </summary>
        [Association(Storage = "_syntheticLocationRef", ThisKey = "SyntheticLocationId")]
        public SyntheticLocation SyntheticLocation
        {
            get { return _syntheticLocationRef.Entity; }
            set { _syntheticLocationRef.Entity = value; }
        }

        private EntityRef<SyntheticLocation> _syntheticLocationRef;

        [Column(Name = "create_date",
                DbType = "DATETIME",
                CanBeNull = false,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        { get; set; }

        [Column(Name = "create_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId
        { get; set; }

        public AssociatedSyntheticLocation()
        {
            _syntheticLocationRef = default(EntityRef<SyntheticLocation>);
        }
    }

    #endregion AssociatedSyntheticLocation Table
}
