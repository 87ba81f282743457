using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// data object contains minimum amount of data for company/administation screens
    /// </summary>
    public class CompanySearch : IDataObject
    {
        /// <summary>
        /// This lookup has no change-log identity. It always reads -1, and the setter drops
        /// whatever is assigned.
        /// </summary>
        public long ChangeLogId
        {
            get { return -1; }
            set { }
        }

        /// <summary>
        /// No Table attribute, so the mapped columns only serve rows read through a query or
        /// command that returns id and name.
        /// </summary>
        [Column(Name = "id", CanBeNull = false, DbType = "INT")]
        public int Id { get; set; }

        [Column(Name = "name", CanBeNull = false, DbType = "NVARCHAR(255)")]
        public string Name { get; set; }

    }
}
