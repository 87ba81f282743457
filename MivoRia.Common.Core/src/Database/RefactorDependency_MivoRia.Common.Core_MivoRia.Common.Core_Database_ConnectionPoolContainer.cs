/*
 * Holds one DatabaseConnectionPool per database prefix, built from configuration values at
 * construction and found again by prefix. AddParameters registers a prefix's connection settings
 * and its pool size parameter, and SetUpConnectionPool later reads them from the same container. A
 * prefix's parameters therefore need to be in the container before it is passed to the
 * constructor. Dispose disposes every pool and logs once, while the finalizer only marks the
 * container disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.Core.Database
{
    /// <summary>
    /// A wrapper for the database connection.
    /// </summary>
    public class ConnectionPoolContainer : IDisposable
    {
        #region Constructors
        public ConnectionPoolContainer(ConfigParameterContainer parameters, ILogger logger, IList<string> dbPrefixList)
        {
            _log = logger;
            foreach (var dbPrefix in dbPrefixList)
            {
                // A prefix listed twice replaces the earlier entry in the lookup.
                _poolLookup[dbPrefix] = SetUpConnectionPool(parameters, logger, dbPrefix);
            }
        }

        #endregion

        #region Methods

        protected static DatabaseConnectionPool SetUpConnectionPool(ConfigParameterContainer parameters, ILogger logger, string prefix)
        {
            DatabaseConnectionPool dbPool = new DatabaseConnectionPool();
            dbPool.Log = logger;
            dbPool.ConnectionString = DatabaseUtility.GetConnectionString(prefix, parameters);
            // Size comes from the prefix joined to DatabaseConnections, e.g. prefix Main reads
            // MainDatabaseConnections; Initialize runs only after the log, connection string and
            // size are set.
            dbPool.Size = parameters[prefix + DatabaseConnections].ValueInt;
            dbPool.Initialize();
            return dbPool;

        }

        protected static void AddParameters(ConfigParameterContainer parameters, string prefix)
        {
            DatabaseUtility.AddParameters(prefix, parameters);
            // Pool size defaults to 1 and is limited to 1 through 60.
            parameters.Add(new ConfigParameter(prefix + DatabaseConnections, DatabaseConnectionsDescription,
                new ConfigParameterIntegerLimits(DefaultDatabaseConnections, 1, 60),
                ConfigParameter.ParameterType.Integer32));
        }

        protected DatabaseConnectionPool PoolLookup(string prefix)
        {
            // Unknown prefixes give null rather than throwing, so callers must check the result.
            if (_poolLookup.Keys.Contains(prefix))
            {
                return _poolLookup[prefix];
            }
            return null;
        }

        #endregion

        #region Destructors

        ~ConnectionPoolContainer()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag keeps a second Dispose call from disposing the pools again; the finalizer
            // path skips the pools because managed objects may already be finalized.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    foreach (var pool in _poolLookup.Values)
                    {
                        pool.Dispose();
                    }
                    _log.Info($"Displosing of DBHandler");
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Fields
        bool _isDisposed;
        /// <summary>
        /// Starts empty with room for three prefixes; the constructor fills it.
        /// </summary>
        IDictionary<string, DatabaseConnectionPool> _poolLookup = new Dictionary<string, DatabaseConnectionPool>(3);
        ILogger _log;
        #endregion

        #region Configuration items
        const string DatabaseConnections = "DatabaseConnections";
        const string DatabaseConnectionsDescription = "Sets the maximum #-of-database-connections to use.";
        const int DefaultDatabaseConnections = 1;
        #endregion
    }
}
