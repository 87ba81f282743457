/*
 * Maps a row of location_facility for LINQ to SQL, tying it to one GeographyCity through
 * GeographyCityId and to a set of SyntheticLocation rows. The constructor builds the backing
 * fields first, since the AssociatedNodes setter copies into the existing set with Assign. Only Id
 * is generated by the database. create_date carries no IsDbGenerated flag, so the value on the
 * object is the one inserted.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "location_facility")]
    public class LocationFacility
    {
        private EntitySet<SyntheticLocation> _associatedNodes;
        private EntityRef<GeographyCity> _geographyCityRef;

        #region Constructors

        public LocationFacility()
        {
            this._associatedNodes = new EntitySet<SyntheticLocation>();
            this._geographyCityRef = default(EntityRef<GeographyCity>);
        }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        /// <summary>
        /// With no ThisKey given, LINQ to SQL matches on this class's primary key: the set holds
        /// SyntheticLocation rows whose SyntheticMonitorPackageId equals this facility's Id.
        /// </summary>
        [Association(OtherKey = "SyntheticMonitorPackageId", Storage = "_associatedNodes")]
        public EntitySet<SyntheticLocation> AssociatedNodes
        {
            get { return this._associatedNodes; }
            set { this._associatedNodes.Assign(value); }
        }
        [Column(Name = "name", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// WhenChanged puts the creating contact into the update's concurrency check once it is
        /// changed, while CreateDate is left out of that check.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public int? CreateContactId { get; set; }
        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public string Description { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is written as 0; GeographyCity below resolves to the
        /// city whose key equals this value.
        /// </summary>
        [Column(Name = "geography_city_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int GeographyCityId { get; set; }
        [Association(Storage = "_geographyCityRef", ThisKey = "GeographyCityId")]
        public GeographyCity GeographyCity
        {
            get { return this._geographyCityRef.Entity; }
            set { this._geographyCityRef.Entity = value; }
        }
    }
}
