/*
 * Declares the data context class, whose constructors forward the connection and optional mapping
 * source to BaseDataContext, and routes the base class's logging to one static logger.
 */
#pragma warning disable 1591

using System;
using System.Data;
using System.Data.Linq.Mapping;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.DataObjects
{
    [CLSCompliant(false)]
    public partial class HawkDataContext : BaseDataContext, IHawkDataContext, IDataContext, IHawkDataContextTables
    {
        public HawkDataContext(string connectionString)
            : base(connectionString)
        {
        }

        public HawkDataContext(IDbConnection connection)
            : base(connection)
        {
        }

        public HawkDataContext(string connectionString, MappingSource mappingSource)
            : base(connectionString, mappingSource)
        {
        }

        public HawkDataContext(IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Because the property is static, one logger is shared by every instance. It may be null,
        /// which Execute and ExecuteNonQuery check before logging.
        /// </summary>
        public static ILogger DefaultLogger { get; set; }

        protected override ILogger Logger
        {
            get { return DefaultLogger; }
        }
    }
}
#pragma warning restore 1591
