/*
 * Maps a row of associated_synthetic_location_group, linking an object given by ObjectTypeId and
 * ObjectId to a synthetic location group. SyntheticLocationGroupId is the foreign key, and the
 * SyntheticLocationGroup property follows it through an EntityRef loaded on demand. Only creation
 * is audited: Id and CreateDate come from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    #region AssociatedSyntheticLocationGroup Table

    [Table(Name = "associated_synthetic_location_group")]
    public class AssociatedSyntheticLocationGroup : IDataObject, ICreateDate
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
        /// Held as Int32 here, where the single-location link uses Int16, so ids above 32767 fit.
        /// </summary>
        [Column(Name = "synthetic_location_group_id",
                DbType = "INT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 SyntheticLocationGroupId
        { get; set; }

        /// <summary>
        /// Matches SyntheticLocationGroupId against the primary key of SyntheticLocationGroup
        /// because no OtherKey is named.
        /// </summary>
        [Association(Storage = "_syntheticLocationGroupRef", ThisKey = "SyntheticLocationGroupId")]
        public SyntheticLocationGroup SyntheticLocationGroup
        {
            get { return _syntheticLocationGroupRef.Entity; }
            set { _syntheticLocationGroupRef.Entity = value; }
        }

        private EntityRef<SyntheticLocationGroup> _syntheticLocationGroupRef;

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

        /// <summary>
        /// Assigns the empty EntityRef, which is the same state the struct field starts in. The
        /// group is then fetched lazily from the key on first read.
        /// </summary>
        public AssociatedSyntheticLocationGroup()
        {
            _syntheticLocationGroupRef = default(EntityRef<SyntheticLocationGroup>);
        }
    }

    #endregion AssociatedSyntheticLocationGroup Table
}
