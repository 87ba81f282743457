/*
 * Maps one row of regex_association through LINQ to SQL. Each row gives an object, identified by
 * type id and object id, an is-regex flag with an optional pattern and flags. The class implements
 * IDataObject by reusing its own key as ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="regex_association")]
	public class RegexAssociation : IDataObject
    {
        /// <summary>
        ///  To cover the corresponding property in ChangeLog Table
        /// </summary>
        public long ChangeLogId
        {
            // Widens the int key to long. A row with Id 42 reports ChangeLogId 42, and a new
            // object reports 0 until insert syncs the generated Id back.
            get { return Id; }
        }
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }

        [Column(Name="object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte ObjectTypeId
        {
            get;
            set;
        }
        
        [Column(Name="object_id", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public long ObjectId
        {
            get;
            set;
        }
        
        [Column(Name="is_regex", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public bool IsRegex
        {
            get;
            set;
        }
        
        /// <summary>
        /// Flags and pattern may both be null, and nothing here requires them to be set when
        /// IsRegex is true.
        /// </summary>
        [Column(Name="regex_flags", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public int? RegexFlags
        {
            get;
            set;
        }
        
        [Column(Name="regex_pattern", DbType="NVARCHAR(1024)", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexPattern
        {
            get;
            set;
        }

        [Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// Filled by the database and read back on insert. ChangeDate above is not generated and
        /// goes out as set on the object.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
    }
}
