/*
 * Maps one row of the location_facility table for LINQ to SQL, with scalar columns for name,
 * status, object and audit values and two association properties backed by the private fields
 * named in their Storage settings. After an insert a DataContext fills Id, loads the
 * SyntheticLocation rows whose SyntheticMonitorPackageId matches that Id, and resolves
 * GeographyCity from GeographyCityId. ChangeDate and CreateDate are not database-generated, so a
 * caller must set them before submitting.
 */
#region Using Directives

using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="location_facility")]
    public class LocationFacility
    {
        /// <summary>
        /// Storage for AssociatedNodes; LINQ to SQL reads and writes this field directly by its
        /// name, so renaming it breaks the Storage mapping.
        /// </summary>
        private EntitySet<SyntheticLocation> _associatedNodes;
        private EntityRef<GeographyCity> _geographyCityRef;

        public LocationFacility()
        {
            _associatedNodes = new EntitySet<SyntheticLocation>();
            _geographyCityRef = default(EntityRef<GeographyCity>);
        }

        /// <summary>
        /// The database assigns the key and AutoSync.OnInsert copies it back after SubmitChanges,
        /// so Id reads 0 on a new object until then.
        /// </summary>
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// No ThisKey is given, so the link uses this class's primary key Id, matched against
        /// SyntheticMonitorPackageId on SyntheticLocation.
        /// </summary>
        [Association(Storage = "_associatedNodes", OtherKey = "SyntheticMonitorPackageId")]
        public EntitySet<SyntheticLocation> AssociatedNodes
        {
            get => _associatedNodes;
            // Assign replaces the contents of the existing set rather than the field itself, so
            // the instance LINQ to SQL tracks stays in place.
            set => _associatedNodes.Assign(value);
        }

        [Column(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        [Column(Name="object_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId
        {
            get;
            set;
        }

        [Column(Name="object_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId
        {
            get;
            set;
        }

        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get;
            set;
        }

        [Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate
        {
            get;
            set;
        }

        [Column(Name="change_contact_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId
        {
            get;
            set;
        }

        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get;
            set;
        }

        [Column(Name="create_contact_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId
        {
            get;
            set;
        }

        [Column(Name="description", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            get;
            set;
        }

        [Column(Name="geography_city_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int GeographyCityId
        {
            get;
            set;
        }

        [Association(Storage = "_geographyCityRef", ThisKey = "GeographyCityId")]
        public GeographyCity GeographyCity
        {
            get => _geographyCityRef.Entity;
            // The setter stores only the entity reference; GeographyCityId is not changed here, so
            // the key and the reference are set separately.
            set => _geographyCityRef.Entity = value;
        }

    }



}
