/*
 * Holds one row of points usage whose values are loaded from the columns named in its Column
 * attributes. The setters are private, so only code inside the class or reflection-based mapping
 * can fill them. No Table attribute or primary key is declared.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class PointsUsage : IDataObject
    {
        /// <summary>
        /// The getter always returns -1, and the setter discards any value assigned.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return -1;
            }
            set
            {
                
            }
        }

        [Column(Name = "id", DbType = "INT")]
        public int Id { get; private set; }
        [Column(Name = "division_id", DbType = "INT")]
        public long? DivisionId { get; private set; }
        [Column(Name = "product_id", DbType = "INT")]
        public long? ProductId { get; private set; }
        /// <summary>
        /// Loads from test_folder_id, because binding follows the attribute's Name rather than the
        /// property name.
        /// </summary>
        [Column(Name = "test_folder_id", DbType = "INT")]
        public long? FolderId { get; private set; }
        [Column(Name = "object_type_id", DbType = "TINYINT")]
        public byte ObjectTypeId { get; private set; }
        [Column(Name = "object_id", DbType = "BIGINT")]
        public long? ObjectId { get; private set; }
        [Column(Name = "total_points", DbType = "FLOAT")]
        public double? Points { get; private set; }
        [Column(Name = "report_interval", DbType = "DATETIME")]
        public DateTime ReportInterval { get; private set; }
        [Column(Name = "name", DbType = "NVARCHAR(128)")]
        public string Name { get; private set; }
    }
}
