/*
 * Wraps a LINQ to SQL DataContext so derived contexts get table wrappers, an IDbTransaction view
 * of the transaction and SQL logging through an ILogger. Every constructor chains to one that
 * calls SetUpLogging. SetUpLogging reads the abstract Logger, so a derived override is read before
 * the derived constructor body has run.
 */
using MivoRia.Common.Interfaces.Core;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Common.Core.Database
{
    public abstract class BaseDataContext : DataContext
    {
        protected abstract ILogger Logger { get; }
        protected ITableWrapper<T> GetWrapper<T>() where T : class { return new TableWrapper<T>(GetTable<T>()); }
        public new IDbTransaction Transaction
        {
            get => base.Transaction;
            // A transaction that is not a DbTransaction becomes null through the as cast.
            set => base.Transaction = value as DbTransaction;
        }

        #region Constructors
        protected BaseDataContext(string connectionString) : this(connectionString, DefaultMappingSource) { }
        protected BaseDataContext(IDbConnection connection) : this(connection, DefaultMappingSource) { }
        protected BaseDataContext(string connectionString, MappingSource mappingSource) : base(connectionString, mappingSource) { SetUpLogging(); }
        protected BaseDataContext(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource) { SetUpLogging(); }
        #endregion
        #region Methods - Private
        void SetUpLogging()
        {
            if (Logger?.AllowDebug == true)
            {
                Log = new DbTextWriter(Logger);
            }

        }
        #endregion
        #region Statics
        static MappingSource DefaultMappingSource = new AttributeMappingSource();
        #endregion
    }
}
