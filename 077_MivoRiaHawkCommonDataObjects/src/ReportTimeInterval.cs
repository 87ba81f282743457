/*
 * Maps one row of report_time_interval through LINQ to SQL: a byte id, a name and a description,
 * each text with an optional string key id beside it.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="report_time_interval")]
    public class ReportTimeInterval
    {
        /// <summary>
        /// The key is not database-generated, so a new row is inserted with whatever Id is set, or
        /// 0 if none is set. As a byte, it spans 0 to 255, like TINYINT.
        /// </summary>
        [Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte Id
        {
            get;
            set;
        }
        [Column(Name="name", DbType="VARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }
        [Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? NameStringKeyId
        {
            get;
            set;
        }
        [Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string Description
        {
            get;
            set;
        }
        [Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId
        {
            get;
            set;
        }
        /// <summary>
        /// Generated by the database and read back after insert. UpdateCheck.Never leaves it out of
        /// concurrency checks.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
    }
}
