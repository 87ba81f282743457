/*
 * Maps a row of the notification_bit_flag lookup table for LINQ to SQL, with the same name,
 * description and string key id columns as the other lookup tables here.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="notification_bit_flag")]
    public class NotificationBitFlag
    {

        /// <summary>
        /// Ids are TINYINT values assigned by the caller; this class does not tie them to any bit
        /// position.
        /// </summary>
        [Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id
        {
            get;
            set;
        }

        [Column(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a row can exist without a name key; no association is mapped for it in this
        /// class.
        /// </summary>
        [Column(Name="name_string_key_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId
        {
            get;
            set;
        }

        [Column(Name="description", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description
        {
            get;
            set;
        }

        [Column(Name="description_string_key_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId
        {
            get;
            set;
        }

        [Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync = AutoSync.OnInsert, CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }


    }


}
