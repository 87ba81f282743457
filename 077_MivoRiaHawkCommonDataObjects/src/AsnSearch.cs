using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a ASN Search.
    /// </summary>
    public class AsnSearch : IDataObject
    {
        /// <summary>
        /// Always reports -1 and ignores writes; this result type has no Table mapping and no
        /// change log identity.
        /// </summary>
        public long ChangeLogId { get => -1; set { } }

        /// <summary>
        /// Columns are mapped by name for reading query results only; there is no primary key.
        /// </summary>
        [Column(Name = "id", DbType = "INT", CanBeNull = false)]
        public Int32 Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
        public String Name { get; set; }
    }
}
