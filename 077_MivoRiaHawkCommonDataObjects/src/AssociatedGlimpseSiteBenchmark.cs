/*
 * Maps each row of associated_glimpse_site_benchmark, recording for a glimpse site whether a
 * benchmark of a given type is in use. The database generates Id and CreateDate and returns them
 * on insert. The change date and contact ids come from the object. ChangeLogId returns the key as
 * a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.ComponentModel;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_glimpse_site_benchmark")]
    public class AssociatedGlimpseSiteBenchmark : IDataObject, IChangeAndCreateDate
    {
        #region Public Properties
        /// <inheritdoc />
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "glimpse_site_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 GlimpseSiteId { get; set; }

        /// <summary>
        /// Stored as TINYINT, so benchmark type ids range from 0 to 255.
        /// </summary>
        [Column(Name = "glimpse_site_benchmark_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteBenchmarkTypeId { get; set; }

        /// <summary>
        /// DefaultValue is component-model metadata and does not assign the property. A new
        /// instance starts as false only through the bool default, which agrees with the attribute.
        /// </summary>
        [Column(Name = "use_benchmark", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged), DefaultValue(false)]
        public Boolean UseBenchmark { get; set; }

        /// <summary>
        /// Not generated by the database, so it must be set by the caller before each write.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
