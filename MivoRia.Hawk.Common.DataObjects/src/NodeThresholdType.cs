/*
 * Maps a row of the node_threshold_type lookup table for LINQ to SQL with a short name, an
 * optional description and optional string key ids for both.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="node_threshold_type")]
    public class NodeThresholdType
    {

        /// <summary>
        /// Caller-assigned TINYINT key from 0 to 255; nothing generates it.
        /// </summary>
        [Column(Name="id", DbType="TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id 
        {
            get; 
            set; 
        }

        /// <summary>
        /// VARCHAR(32) limits the name to 32 characters; that length is enforced by the database,
        /// not by this class.
        /// </summary>
        [Column(Name="name", DbType="VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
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

        /// <summary>
        /// Supplied by the database on insert and read back through AutoSync.OnInsert.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull = false, IsDbGenerated=true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }


    }



}
