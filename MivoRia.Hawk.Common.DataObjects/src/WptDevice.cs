/*
 * Maps a row of wpt_device for LINQ to SQL, placing a device type in a folder. The key and create
 * date are generated by the database and synced back on insert. It has no change columns, matching
 * ICreateDate rather than IChangeAndCreateDate.
 */
#region Imports

using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_device")]
    public class WptDevice : IDataObject, ICreateDate
    {
        #region IDataObject Members

        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// No UpdateCheck is given, so the folder id takes the default Always check;
        /// AutoSync.OnInsert also re-reads it after insert.
        /// </summary>
        [Column(Name = "folder_id", DbType = "INT", CanBeNull = false,
            AutoSync = AutoSync.OnInsert)]
        public int FolderId { get; set; }

        [Column(Name = "device_type_id", DbType = "SMALLINT", CanBeNull = false,
            UpdateCheck = UpdateCheck.WhenChanged)]
        public short DeviceTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
