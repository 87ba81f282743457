/*
 * Holds an id and a name read from the id and name columns; ChangeLogId always returns -1 and its
 * setter discards any value.
 */
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    
    public class AsnSearch : IDataObject
    {
        public long ChangeLogId { get { return -1; } set { } }

        [Column(Name = "id", DbType = "INT", CanBeNull = false)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
        public string Name { get; set; }
        
    }
}
