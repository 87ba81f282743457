/*
 * Maps a row of the monitor_type lookup table for LINQ to SQL, holding a name and a description
 * plus an optional string key id for each.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="monitor_type")]
    public class MonitorType
    {

        /// <summary>
        /// The key is not database-generated, so a caller must choose the TINYINT Id, 0 to 255,
        /// before inserting.
        /// </summary>
        [Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id 
        {
            get; 
            set; 
        }

        [Column(Name="name", DbType="VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        [Column(Name="name_string_key_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId
        {
            get;
            set;
        }

        [Column(Name="description", DbType="VARCHAR(512)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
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

        /// <summary>
        /// Filled by the database on insert and copied back by AutoSync.OnInsert, so a value set
        /// beforehand is not sent.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
        

    }
    


}
