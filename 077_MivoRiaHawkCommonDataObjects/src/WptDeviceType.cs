/*
 * Maps a row of wpt_device_type to a LINQ to SQL entity holding a device setup: browser,
 * connection, platform, screen size, pixel ratio, user agent and CPU throttle, plus status and
 * audit columns. Id and CreateDate come from the database on insert. Editable settings use
 * UpdateCheck.WhenChanged, so a submit conflicts only if a column changed here was also altered in
 * the database in the meantime. The audit columns and IsEmulated are never checked.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_device_type")]
    public class WptDeviceType : Interfaces.DataObjects.IDataObject, Interfaces.DataObjects.ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "name", DbType = "VARCHAR(255)", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true,
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Has AutoSync.OnInsert without IsDbGenerated, so the value set in code is inserted and
        /// then reread from the row after insert. No UpdateCheck is given, so the ColumnAttribute
        /// default of Always applies and this column always joins the conflict check.
        /// </summary>
        [Column(Name = "browser_type_id", DbType = "SMALLINT", CanBeNull = false,
        AutoSync = AutoSync.OnInsert)]
        public short BrowserTypeId { get; set; }

        [Column(Name = "connection_type_id", DbType = "SMALLINT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public short ConnectionTypeId { get; set; }

        /// <summary>
        /// Width and height are separately nullable, so a row may hold neither, either or both.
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

        [Column(Name = "throttle_cpu", DbType = "FLOAT", CanBeNull = true,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public float? ThrottleCpu { get; set; }

        [Column(Name = "platform_type_id", DbType = "TINYINT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public short PlatformTypeId { get; set; }

        [Column(Name = "is_emulated", DbType = "BIT",
        UpdateCheck = UpdateCheck.Never)]
        public bool IsEmulated { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = true,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionId { get; set; }

        /// <summary>
        /// DefaultValue is component-model metadata only and LINQ to SQL does not apply it; a new
        /// instance already holds 0 as the byte default.
        /// </summary>
        [Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT",
        UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Not database-generated, so code must assign ChangeDate before submit, and unlike
        /// CreateDate it is not read back.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", 
        UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", 
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, 
        UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", 
        UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
