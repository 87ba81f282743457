/*
 * Maps a row of wpt_device_type for LINQ to SQL: a named device profile with browser, connection
 * and platform ids, an optional screen size, pixel ratio, user agent and CPU throttle, an
 * emulation flag and an optional division. The key and create date are generated on insert and
 * synced back, while the change date and change contact are written as set. It implements
 * ICreateDate even though it also maps change columns.
 */
#region Imports

using System.ComponentModel;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_device_type")]
    public class WptDeviceType : IDataObject, ICreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Returns Id widened to long; Id is an int property over a SMALLINT column.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// With no UpdateCheck set, the browser type id is always part of the concurrency check,
        /// and AutoSync.OnInsert re-reads it after insert.
        /// </summary>
        [Column(Name = "browser_type_id", DbType = "SMALLINT", CanBeNull = false,
            AutoSync = AutoSync.OnInsert)]
        public short BrowserTypeId { get; set; }

        [Column(Name = "connection_type_id", DbType = "SMALLINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public short ConnectionTypeId { get; set; }

        /// <summary>
        /// Width and height are nullable independently, so a row may store one without the other.
        /// </summary>
        [Column(Name = "screen_res_width", DbType = "SMALLINT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ScreenResWidth { get; set; }

        [Column(Name = "screen_res_height", DbType = "SMALLINT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ScreenResHeight { get; set; }

        [Column(Name = "pixel_ratio", DbType = "FLOAT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public float? PixelRatio { get; set; }

        [Column(Name = "user_agent", DbType = "VARCHAR(255)", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public string UserAgent { get; set; }

        /// <summary>
        /// The FLOAT columns map to float? here; null means no value is stored.
        /// </summary>
        [Column(Name = "throttle_cpu", DbType = "FLOAT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public float? ThrottleCpu { get; set; }

        [Column(Name = "platform_type_id", DbType = "TINYINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public short PlatformTypeId { get; set; }

        /// <summary>
        /// The flag skips the concurrency check, so a concurrent change to it alone raises no
        /// conflict.
        /// </summary>
        [Column(Name = "is_emulated", DbType = "BIT",
            UpdateCheck = UpdateCheck.Never)]
        public bool IsEmulated { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = true,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }

        /// <summary>
        /// DefaultValue only describes 0 to designers and serializers; the property starts at 0
        /// anyway, as that is the byte default.
        /// </summary>
        [Column(Name = "status_type_id", CanBeNull = false,
            DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
