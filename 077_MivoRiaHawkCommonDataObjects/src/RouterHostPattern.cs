/*
 * Maps one router_host_pattern row through LINQ to SQL: an order number, a case-insensitivity
 * flag, a pattern string, a status, and change and create audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="router_host_pattern")]
    public class RouterHostPattern
    {
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }
        /// <summary>
        /// A plain INT column, and nothing here makes order numbers unique or contiguous.
        /// </summary>
        [Column(Name="order_number", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int OrderNumber
        {
            get;
            set;
        }
        [Column(Name="is_case_insensitive", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public bool IsCaseInsensitive
        {
            get;
            set;
        }
        /// <summary>
        /// Required and limited to 255 non-Unicode characters. This class stores the pattern text
        /// without compiling or checking it.
        /// </summary>
        [Column(Name="pattern", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Pattern
        {
            get;
            set;
        }
        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId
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
        /// The contact ids join the update's concurrency check only when modified, while both dates
        /// use Never.
        /// </summary>
        [Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? ChangeContactId
        {
            get;
            set;
        }
        /// <summary>
        /// Neither CreateDate nor ChangeDate is database-generated, so both are written as set on
        /// the object.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
        [Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public int? CreateContactId
        {
            get;
            set;
        }
    }
}
