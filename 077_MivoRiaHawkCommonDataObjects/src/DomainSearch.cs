/*
 * Holds an id and a name, which LINQ to SQL column attributes map to columns named id and name; no
 * table mapping is attached to the class.
 */
namespace MivoRia.Hawk.Common.DataObjects {
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;
    using Mindbox.Data.Linq;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    public class DomainSearch : IDataObject
    {
       
        public DomainSearch()
        {
        }

        /// <summary>
        /// Always reports -1, and any value assigned is discarded.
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

        [ColumnAttribute(DbType="INT", CanBeNull=false, Name="id")]
        public int Id
        {
            get;set;
        }

        [ColumnAttribute(DbType="NVARCHAR(255)", CanBeNull=false, Name="name")]
        public string Name
        {
            get;set;
        }

  

    }
}
