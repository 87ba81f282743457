/*
 * Maps one row of the country_state_city table for LINQ to SQL, tying a country id to an optional
 * state and city, a display name, optional coordinates and a status. Other-language versions of
 * the name hang off NameStringKeyId. NameStringKey follows it to a StringKey row, and
 * NameLanguageString gathers every LanguageString whose StringKeyId equals it. The constructor
 * prepares both association backing fields before the data context fills them.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "country_state_city")]
    public class CountryStateCity: IDataObject
    {
        /// <summary>
        /// The database assigns the key on insert, and AutoSync.Always reads it back into Id after
        /// each insert or update.
        /// </summary>
        [Column(Name = "id", DbType = "INT",IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.Always, CanBeNull = false)]
        public int Id { get; set; }

        /// <summary>
        /// Widens Id to long and has no Column attribute, so it is never written to the table; an
        /// Id of 42 yields 42.
        /// </summary>
        public long ChangeLogId => Id;

        [Column(Name = "country_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public short CountryId { get; set; }

        [Column(Name = "state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? StateId { get; set; }

        [Column(Name="geography_city_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? GeographyCityId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        private EntityRef<StringKey> _nameStringKeyRef;
        [Association(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
        public StringKey NameStringKey
        {
            get { return _nameStringKeyRef.Entity; }
            set { _nameStringKeyRef.Entity = value; }
        }

        /// <summary>
        /// Created in the constructor, so NameLanguageString is not null on a new object even
        /// before anything loads.
        /// </summary>
        private EntitySet<LanguageString> _nameLanguageStrings;
        [Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> NameLanguageString
        {
            get { return _nameLanguageStrings; }
            // Assign copies the given items into the existing set instead of replacing the
            // reference, so the set the data context tracks stays the same instance.
            set { _nameLanguageStrings.Assign(value); }
        }

        [Column(Name = "latitude", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? Latitude { get; set; }

        [Column(Name="longitude",DbType="REAL",UpdateCheck=UpdateCheck.WhenChanged)]
        public float? Longitude { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME",UpdateCheck=UpdateCheck.Never , CanBeNull=false)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        public CountryStateCity()
        {
            this._nameStringKeyRef = default(EntityRef<StringKey>);
            this._nameLanguageStrings = new EntitySet<LanguageString>();
            }
    }
}
