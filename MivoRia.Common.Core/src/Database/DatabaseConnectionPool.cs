using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using System.Data.SqlClient;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Database
{
	/// <summary>
	/// The DatabaseConnectionPool class provides a fixed-size pool of database connections that can be used over and over for the duration of the program.
	///
	/// Because it's one of the more expensive and lengthy operations in any computer program, this class acts as a pool, where each database connection
	/// will attempt to remain connected to the database, so that operations repeated over and over can be done much faster.
	///
	/// Consumers of this class may acquire a database connection from it, and are required to release them back when they're done in order to service other callers of this pool.
	///
	/// The size of the pool is determined by using the Common.DatabaseConnections parameter which defaults to 1.
	///
	/// NOTE: Using "MultipleActiveResultSets" has been shown to cause issues with closed connections, so it is recommended to just not use this option.
	///
	/// </summary>
	public class DatabaseConnectionPool : IDatabaseConnectionPool, IDisposable
	{
		#region Constants

		/// <summary>
		/// Denotes a limit on the parameter for a custom count setting.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits ParameterDatabaseConnectionsLimits = new ConfigParameterIntegerLimits(1L, 1L, 50L);

		// -------------------------------------------------------------------------
		// Constant
		// -------------------------------------------------------------------------

		/// <summary>
		/// The name of this class used for logging.
		/// </summary>
		public const string ClassName = "DatabaseConnectionPool";

		/// <summary>
		/// The format when there was trying to call a method prior to calling the 'Initialize' method.
		/// </summary>
		private const string FormatInvalidOperationMethod = "The 'DatabaseConnectionPool.{0}' method can only be called after having called the 'Initialize' method.";

		/// <summary>
		/// The format when there was trying to call a property after the 'Initialize' method has already been called.
		/// </summary>
		private const string FormatInvalidOperationProperty = "The 'DatabaseConnectionPool.{0}' property can only be set prior to calling the 'Initialize' method.";

		#endregion

		#region Class state fields

		/// <summary>
		/// Whether the 'Initialize' method has been called.
		/// </summary>
		private bool _isInitialized = false;

		/// <summary>
		/// Whether the 'Dispose' method has been called.
		/// </summary>
		private bool _isDisposed = false;

		/// <summary>
		/// A collection of the database connections that will have been initialized in the 'Initialize' method.
		/// </summary>
		private DatabaseConnectionPoolData[] _dbPoolData = null;

		/// <summary>
		/// Manual reset event that is signaled while no database connection is in use.
		/// </summary>
		private ManualResetEvent _eventNoneInUse = new ManualResetEvent(true);

		/// <summary>
		/// Manual reset event used to signal the termination of this pool object.
		/// </summary>
		private ManualResetEvent _eventTerminate = new ManualResetEvent(false);

		/// <summary>
		/// A dictionary that is used to track which database connection pool data is use. At first, this collection is empty.
		/// </summary>
		private Dictionary<int, DatabaseConnectionPoolData> _hashInUse = new Dictionary<int, DatabaseConnectionPoolData>();

		/// <summary>
		/// The kind of database we are connecting to.
		/// </summary>
		private DatabaseKind _kind = DatabaseKind.SqlServer;

		/// <summary>
		/// Object used for locking in a thread-safe way in this class.
		/// </summary>
		private object _lockObject = new Object();

		/// <summary>
		/// A logger instance, which is optional for this class.
		/// </summary>
		private ILogger _log;

		/// <summary>
		/// Semaphore to control the access mechanism of acquiring a database connection object.
		/// </summary>
		private Semaphore _semaphore = null;

		/// <summary>
		/// How big the database connection pool should be.
		/// </summary>
		private int _size = DatabaseConnectionPool.ParameterDatabaseConnectionsLimits.DefaultInt;

		/// <summary>
		/// A queue of the database connection pools which contains the ones that are not in use. At the beginning of the 'Initialize' method, this queue contains all the pool data objects.
		/// </summary>
		private Queue<DatabaseConnectionPoolData> _queueNotInUse = new Queue<DatabaseConnectionPoolData>();

		/// <summary>
		/// The database connection string to use for all the connections.  This must be setup before calling the Initialize method.
		/// </summary>
		private string _connString;

		/// <summary>
		/// An array of wait handles that are indifferently signaled when either a database connection has become available, or this pool has been terminated.
		/// </summary>
		private WaitHandle[] _waitHandles = null;

		#endregion

		#region Class properties

		/// <summary>
		/// The database connection string to use for all the connections.  This must be setup before calling the Initialize method.
		///
		/// NOTE: This property cannot be set once the 'Initialize' method has been called.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return _connString;
			}
			set
			{
				// The connection string, terminate event, kind and size are fixed once Initialize
				// has run, because the connections and wait handles are built from them there.
				if(_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "ConnectionString"));

				ConfigParameter.SetMember(ref _connString, value, 1024, ClassName + ".ConnectionString", ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString | ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly);
			}
		}

		/// <summary>
		/// The event designated to terminate this instance.
		///
		/// NOTE: This property cannot be set once the 'Initialize' method has been called.
		/// </summary>
		public ManualResetEvent EventTerminate
		{
			get
			{
				return _eventTerminate;
			}
			set
			{
				if(_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "EventTerminate"));

				// Initialize puts this event into the wait-handle array and Dispose closes it, so
				// a caller-supplied event belongs to the pool from then on.
				if(value == null) throw new ArgumentException("The 'DatabaseConnectionPool.EventTerminate' property cannot be set to null.");

				_eventTerminate = value;
			}
		}

		/// <summary>
		/// The kind of database (i.e. flavor) we're connecting to and using.
		///
		/// NOTE: This property cannot be set once the 'Initialize' method has been called.
		/// </summary>
		public DatabaseKind Kind
		{
			get
			{
				return _kind;
			}
			set
			{
				if(_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Kind"));

				_kind = value;
			}
		}


		/// <summary>
		/// The logger to use for general logging.
		/// If not set, an empty Log instance will be used, where every operation called on it will just do nothing.
		/// </summary>
		public ILogger Log
		{
			set
			{
				_log = value;
			}
			get
			{
				// This falls back to the shared logger whenever no logger was set, including after
				// Log has been set to null.
				return _log ?? LoggerSingleton.Log;
			}
		}


		/// <summary>
		/// Get or set the size of the pool.
		///
		/// NOTE: This property cannot be set once the 'Initialize' method has been called.
		/// </summary>
		public int Size
		{
			get
			{
				return _size;
			}
			set
			{
				if(_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Size"));

				// Every size goes through the limits declared above: default 1, lower bound 1,
				// upper bound 50. Initialize sizes both the semaphore and the connection array
				// from this value.
				_size = ParameterDatabaseConnectionsLimits.Validate(value);
			}
		}

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// The default constructor is used when one wishes to call accessors individually to configure setup.
		/// </summary>
		public DatabaseConnectionPool()
		{
		}


		/// <summary>
		/// Constructor that sets the pool size and the connection string.
		/// </summary>
		/// <param name="size"></param>
		/// <param name="connectionString"></param>
		public DatabaseConnectionPool(int size, string connectionString) : this(size, connectionString, DatabaseKind.SqlServer)
		{
		}


		/// <summary>
		/// Constructor that sets the pool size, the connection string, and what kind of database to load.
		/// </summary>
		public DatabaseConnectionPool(int size, string connectionString, DatabaseKind kind)
		{
			// Both values go through the property setters, so the same checks apply as when the
			// pool is set up with the default constructor. The kind is written straight to the
			// field.
			ConnectionString = connectionString;
			Size = size;
			_kind = kind;
		}


		/// <summary>
		/// Finalizer.
		/// </summary>
		~DatabaseConnectionPool()
		{
			// The finalizer passes false so no managed handle is touched. It only marks the
			// instance as disposed.
			Dispose(false);
		}


		#endregion

		#region Public methods from IDisposable

		/// <summary>
		/// The clean-up IDisposable interface method.
		/// </summary>
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing).
			Dispose(true);

			// After an explicit dispose the finalizer has nothing left to do, so it is skipped.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// To be called only once for any instance to configure the physical resources required to simulate a database connection pool.
		/// </summary>
		public void Initialize()
		{
			if(!_isInitialized)
			{
				// Only the connection string is required. Size, kind and the terminate event
				// already have usable defaults.
				if(_connString == null) throw new InvalidOperationException("The 'DatabaseConnectionPool.Initialize' method cannot be called prior to setting the 'ConnectionString' property.");

				// Initialize the semaphore.
				_semaphore = new Semaphore(_size, _size);

				// Set these up such that when the Semaphore object is signaled there's another object there responding to it.
				_waitHandles = new WaitHandle[2] { _semaphore, _eventTerminate };

				// Initialize the database connections.
				_dbPoolData = new DatabaseConnectionPoolData[_size];

				// Connections are created closed and are only opened in AcquireConnection. Each
				// entry's index equals its slot in _dbPoolData, which is the key used in
				// _hashInUse.
				for(int i = 0; i < _size; i++)
				{
					// Every entry is queued here, so while nothing is in use the queue count
					// equals the semaphore count.
					_dbPoolData[i] = new DatabaseConnectionPoolData(i, new SqlConnection(_connString));

					_queueNotInUse.Enqueue(_dbPoolData[i]);
				}

				// This is set only once every connection is queued. A throw before this point
				// leaves the instance uninitialized.
				_isInitialized = true;
			}
			else
			{
				throw new InvalidOperationException("The 'DatabaseConnectionPool.Initialize' method can only be called once.");
			}
		}


		/// <summary>
		/// Terminate this database connection pool instance while using the default timeout to wait for all active connections to have been returned.
		/// </summary>
		public void Terminate()
		{
			// Timeout.Infinite waits for every acquired connection to come back, so a connection
			// that is never released blocks this call forever.
			Terminate(Timeout.Infinite);
		}


		/// <summary>
		/// Terminate this database connection pool instance with a specific timeout which defines how long to wait for the time that all connections have been returned. Smaller values that decrease reaction time will require more environment resources to implement.
		/// </summary>
		/// <param name="timeout"></param>
		public void Terminate(int timeout)
		{
			if(_isInitialized)
			{
				// Signal a termination to any outstanding wait-handles.
				_eventTerminate.Set();

				// The terminate event is set before waiting, so callers blocked in
				// AcquireConnection return null instead of taking slots. Connections already
				// handed out are still waited for. _eventNoneInUse starts signaled, so with
				// nothing acquired this returns at once.
				if(!_eventNoneInUse.WaitOne(timeout, false))
				{
					// This is treated as a warning since the program is about to exit.
					if(Log != null) Log.Warn("The 'DatabaseConnectionPool.Terminate' wasn't able to ensure that all of its db-connections were not in use.");
				}

				// The terminate event stays set. From here on, AcquireConnection and
				// ReleaseConnection throw InvalidOperationException, which includes connections
				// still out when the timeout expired.
				_isInitialized = false;
			}
			else
			{
				// NOTE - This is a programmer-mistake only, and thus is treated as an exception.

				throw new InvalidOperationException("The 'DatabaseConnectionPool.Terminate' method cannot be called without having called 'Initialize' first.");
			}
		}

		/// <summary>
		/// Acquires a database connection from the pool.  Please use responsibly and release properly.
		///
		/// NOTE: This method can only be called after the 'Initialize' method has been called.
		/// </summary>
		/// <returns></returns>
		public IDbConnection AcquireConnection()
		{
			// Even with no timeout, this returns null if the pool is terminated while waiting.
			return AcquireConnection(Timeout.Infinite);
		}


		/// <summary>
		/// Acquires a database connection from the queue, given a maximum timeout value.  Please use responsibly and release properly.
		///
		/// NOTE: This method can only be called after the 'Initialize' method has been called.
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public IDbConnection AcquireConnection(int timeout)
		{
			// This returns an open connection, or null when the wait times out or termination is
			// signaled.
			DatabaseConnectionPoolData dbData = null;

			IDbConnection conn      = null;
			IDbConnection acquired = null;

			int gotEvent;

			if(!_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationMethod, "AcquireConnection"));

			// Wait for a database connection object in the pool to become available.
			gotEvent = WaitHandle.WaitAny(_waitHandles, timeout, false);

			// WaitAny returns 0 for the semaphore, 1 for the terminate event and
			// WaitHandle.WaitTimeout on timeout. When both are signaled the lower index wins, so a
			// free slot is still handed out after termination was signaled.
			if(gotEvent == 0)
			{
				// The semaphore was signaled.
				try
				{
					// ReleaseConnection takes the same lock, so the queue and the dictionary
					// change together. The open below runs while holding it, so other acquire and
					// release calls wait for the open to finish.
					lock(_lockObject)
					{
                        // Fetch a database connection...
                        if (_queueNotInUse.Count > 0) {
                            // The queue is first-in first-out, so connections are reused in the
                            // order they were released.
                            dbData = _queueNotInUse.Dequeue();
                            conn = dbData.Connection;
                            // Open the database connection..
                            try {
                                DatabaseUtility.OpenConnection(conn);
                            } catch (Exception) {
                                // On a failed open the entry goes back to the queue so the pool
                                // keeps its full size. The finally block returns the semaphore
                                // slot that the wait took.
                                _queueNotInUse.Enqueue(dbData);
                                throw;
                            }

                            // Save the item as in-use...
                            _hashInUse[dbData.Index] = dbData;

                            // Any connection in use makes Terminate wait until the dictionary is
                            // empty again.
                            _eventNoneInUse.Reset();

                            // Setting this before returning tells the finally block that the slot
                            // now belongs to the caller and must not be released there.
                            acquired = conn;

                            return acquired;
                        }

                        // Not expected!
                        throw new DatabaseConnectionPoolException("The 'DatabaseConnectionPool.AcquireConnection' method didn't find any available connections, but the semaphore did.");
					}
				}
				finally
				{
					//
					// If while acquiring the connection it encountered failure along the way, (including being unable to obtain a database connection), release the semaphore.
					//
					if(acquired == null)
					{
						try
						{
							// This balances the wait above when no connection was handed out. An
							// exception thrown from a finally block would replace the original
							// one, so any failure here is swallowed.
							_semaphore.Release();
						}
						catch(Exception)
						{
						}
					}
				}
			}

			// This is reached only on timeout or termination, when acquired is still null.
			return acquired;
		}


		/// <summary>
		/// Releases a connection back into the pool.
		///
		/// NOTE: This method can only be called after the 'Initialize' method has been called.
		/// </summary>
		/// <param name="connection"></param>
		public void ReleaseConnection(IDbConnection connection)
		{
			bool isFound = false;
			ILogger log = Log;

			if(connection == null) throw new ArgumentNullException("connection");

			if(!_isInitialized) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationMethod, "ReleaseConnection"));

			// Matching uses Equals against each pool entry. A connection from elsewhere, or one
			// already released, leaves isFound false and ends in the ArgumentException below, so a
			// double release is reported instead of being counted twice.
			lock(_lockObject)
			{
				// This might be poor-performance.
				foreach(DatabaseConnectionPoolData dbData in _dbPoolData)
				{
					if(dbData.Connection.Equals(connection))
					{
						if(_hashInUse.ContainsKey(dbData.Index))
						{
							isFound = true;

							try
							{
								// Only DbException is swallowed. Any other exception from closing
								// propagates, but the finally block still returns the entry and
								// the semaphore slot.
								DatabaseUtility.CloseConnection(connection);
							}
							catch(System.Data.Common.DbException ex)
							{
								// NOTE: This failure in release is eaten on purpose, to allow the thread to continue on doing its business.
								if(log != null) log.Exception(ex);
							}
							finally
							{
								// ...Move the database connection-pool data object back to the available queue...
								_queueNotInUse.Enqueue(dbData);

								// ...and remove it from the in-use dictionary.
								_hashInUse.Remove(dbData.Index);

								// The event is set only when the last outstanding connection comes
								// back, matching the Reset in AcquireConnection.
								if(_hashInUse.Count == 0)
								{
									// No items are in use, put the event to unblock the 'terminate' method from doing its job.
									_eventNoneInUse.Set();
								}

								try
								{
									// This gives back the slot taken by the acquiring wait. The
									// dictionary check above limits it to once per acquired
									// connection.
									_semaphore.Release();
								}
								catch(Exception)
								{
								}
							}
						}

						// A matching connection ends the search even when it was not in use, since
						// each connection object occurs once in the array.
						break;
					}
				}
			}

			if(!isFound) throw new ArgumentException("The 'DatabaseConnectionPool.ReleaseConnection' method didn't recognize the input connection object as having been 'in-use' or existing in the pool.");
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Cleanup code common to both public dispose method and finalizer.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
			if(!_isDisposed)
			{
				if(disposing)
				{
					// If connections are still out, Terminate only logs a warning and disposal
					// carries on.
					if(_isInitialized)
					{
						// Kind of a hack to set 0 timeout, causing its' method to not wait when it is called.
						Terminate(0);
					}

					// Both events are closed here, including a terminate event supplied through
					// EventTerminate. This method does not close or dispose the pooled
					// connections.
					_eventNoneInUse.Close();
					_eventTerminate.Close();

					if(_semaphore != null) _semaphore.Close();
				}

				// This is set on both paths, so a second Dispose does nothing.
				_isDisposed = true;
			}
		}

		#endregion


		#region Public types

		/// <summary>
		/// A data-structure for keeping data related to a connection pool.
		/// </summary>
		public class DatabaseConnectionPoolData
		{
			#region Properties

			/// <summary>
			/// Gets or sets an integral pool index that can be used to idenify the connection, or see which connections are in use or not.
			/// </summary>
			public int Index
			{
				get;
				set;
			}


			/// <summary>
			/// Gets or sets the database connection object from this pool.
			/// </summary>
			public IDbConnection Connection
			{
				get;
				set;
			}

			#endregion

			#region Constructors

			/// <summary>
			/// The required default constructor.
			/// </summary>
			public DatabaseConnectionPoolData()
			{
			}


			/// <summary>
			/// A convenient constructor that sets the database connection state at the same time as constructing this object.
			/// </summary>
			public DatabaseConnectionPoolData(int index, IDbConnection conn)
			{
				Index = index;
				Connection = conn;
			}

			#endregion
		}

		#endregion
	}


	/// <summary>
	/// The DatabaseConnectionPoolException class provides database connection pool-specific exceptions.
	/// </summary>
	[Serializable()]
	public class DatabaseConnectionPoolException : Exception
	{
		#region Constructors

		/// <summary>
		/// The default constructor.
		/// </summary>
		public DatabaseConnectionPoolException()
		{
		}


		/// <summary>
		/// The constructor for a message.
		/// </summary>
		public DatabaseConnectionPoolException(string msg) : base(msg)
		{
		}


		/// <summary>
		/// The constructor for a message and an inner exception.
		/// </summary>
		public DatabaseConnectionPoolException(string msg, Exception innerEx) : base(msg, innerEx)
		{
		}


		/// <summary>
		/// Serialization constructor.
		/// </summary>
		protected DatabaseConnectionPoolException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

		#endregion
	}

}
