using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

using MivoRia.Common.Core.Security;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Database
{
	/// <summary>
	/// Provides general utility functions related to database access.
	/// </summary>
	public static class DatabaseUtility
	{
		#region Constants

        /// <summary>
        /// This ends with ';' like every pair BuildConnectionString writes, so it can be appended
        /// directly onto that result.
        /// </summary>
        public const string TrustServerCertificateKeyValue = "TrustServerCertificate=True;";

        /// <summary>
        /// This is registered without the database prefix, so one setting covers every database the
        /// application uses.
        /// </summary>
        private const string ParameterDatabaseInMaintenanceMode = "DatabaseInMaintenanceMode";
        private const string ParameterDatabaseInMaintenanceModeDescription = "If set, it means the databases that the application is using are in maintenance mode, meaning any exceptions coming from the database should get treated as a warning rather than an error while in this mode.\n" +
                                                                             "Thus, setting this will help quiet any email notifications while the databases are in maintenance mode.";

        private const bool ParameterDatabaseInMaintenanceModeDefault = false;

        private const string ParameterAwsSecretIdCredentialsSuffix = "AwsSecretIdCredentials";
        private const string ParameterAwsSecretIdCredentialsDescription = "Specifies the AWS secret-ID credentials from which to obtain the username and password used for the database connection.";
        private const string ParameterAwsSecretIdCredentialsDefault = "AwsSecretIdCredentials";

        private const string AwsSecretIdCredentialsSecretKeyPassword = "Password";
        private const string AwsSecretIdCredentialsSecretKeyUsername = "Username";
        private static readonly List<string> ListAwsCredentialsSecretKeys = new List<string>() { AwsSecretIdCredentialsSecretKeyUsername, AwsSecretIdCredentialsSecretKeyPassword };

        private const string ParameterDataSourceSuffix = "DataSource";
		private const string ParameterDataSourceDescription = "The data source.";
		private const string ParameterDataSourceDefault = @".\SQLEXPRESS";

		private const string ParameterInitialCatalogSuffix = "InitialCatalog";
		private const string ParameterInitialCatalogDescription = "The SQL-Server initial catalog (i.e. database instance).";
		private const string ParameterInitialCatalogDefault = "test_dev";

		private const string ParameterEncryptKeyFileSuffix = "EncryptKeyFile";
		private const string ParameterEncryptKeyFileDescription = "The symmetric encryption key file, used for decrypting the encrypted user-pwd file.";
		private const string ParameterEncryptKeyFileDefault = @"c:\meldalor\security\sql_common.key";

		private const string ParameterEncryptTypeSuffix = "EncryptType";
		private const string ParameterEncryptTypeDescription = "The symmetric encryption type (default='rijndael').";
		private const string ParameterEncryptTypeDefault = "rijndael";

		private const string ParameterEncryptUserPasswordFileSuffix = "EncryptUserPasswordFile";
		private const string ParameterEncryptUserPasswordFile = "The symmetric encrypted user-pwd file.";
		private const string ParameterEncryptUserPasswordFileDefault = @"c:\meldalor\security\sql_common.dat";

		private const string ParameterConnectTimeoutSuffix = "ConnectTimeout";
		private const string ParameterConnectTimeoutDescription = "Controls the wait period in seconds when a new connection is requested, if this timeout expires, an exception will be thrown.";
		private const int  ParameterConnectTimeoutDefault = 15;

		private const string ParameterMaxDotNetPoolSizeSuffix = "MaxDotNetPoolSize";
		private const string ParameterMaxDotNetPoolSizeDescription = "Specifies the maximum size of your connection pool.  Most Web sites do not use more than 40 connections under the heaviest load but it depends on how long your database operations take to complete.";
		private const int  ParameterMaxDotNetPoolSizeDefault = 100;

		private const string ParameterMinDotNetPoolSizeSuffix = "MinDotNetPoolSize";
		private const string ParameterMinDotNetPoolSizeDescription = "Initial number of connections that will be added to the pool upon its creation.  You may chose to set this to a small number if your application needs consistent response times even after it was idle for hours. In this case the first user requests won't have to wait for those database connections to establish.";
		private const int  ParameterMinDotNetPoolSizeDefault = 1;

		private const string ParameterMultipleActiveResultSets = "MultipleActiveResultSets";
		private const string ParameterMultipleActiveResultSetsDescription = "Multiple Active Result Sets (MARS) is a feature that works with SQL Server to allow the execution of multiple batches on a single connection..";
		private const bool ParameterMultipleActiveResultSetsDefault = true;

        private const string ParameterTrustServerCertificate = "TrustServerCertificate";
        private const string ParameterTrustServerCertificateDescription = "If true, \"TrustServerCertificate=True\" is appended to the connection string which means the DB's certificate is always trusted. Otherwise, the DB must have a valid certificate.";
        private const bool ParameterTrustServerCertificateDefault = true;

        #endregion

        #region Public properties

        /// <summary>
        /// Getter/setter for if the databases that the application is using are in maintenance mode, meaning any exceptions coming from the database should get treated as a warning rather than an error while in this mode.
        /// Thus, setting this will help quiet any email notifications while the databases are in maintenance mode.
        /// </summary>
        public static bool DatabaseInMaintenanceMode { get; private set; } = false;

        #endregion


        #region Public Methods

        /// <summary>
        /// Helper method for adding configuration parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParametersGeneral(ConfigParameterContainer parameters)
		{
            // The callback stores the configured value in DatabaseInMaintenanceMode, which
            // GetExceptionLoggerLevel reads on every call.
            parameters.Add(new BoolConfigParameter(name: ParameterDatabaseInMaintenanceMode, description: ParameterDatabaseInMaintenanceModeDescription, defaultValue: ParameterDatabaseInMaintenanceModeDefault,
                                                   (x) =>
                                                   {
                                                       DatabaseInMaintenanceMode = x;
                                                   }));
        }


		/// <summary>
		/// Helper method for adding configuration parameters.
		/// </summary>
		/// <param name="parameters"></param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
            // First set the general parameters that don't require a database prefix.
            AddParametersGeneral(parameters);

            // Then set the regular ones with a database prefix.
            AddParameters(parameters.DatabasePrefix, parameters);
		}

        /// <summary>
        /// Helper method for adding configuration parameters.
        /// </summary>
        /// <param name="dbPrefix">Optional prefix to use instead of the actual database prefix from the parameters parameter.  This is needed for multiple sets of database types.</param>
        /// <param name="parameters"></param>
        public static void AddParameters(string dbPrefix, ConfigParameterContainer parameters)
		{
            // Each name is the prefix followed by a suffix; for example, prefix "Main" gives
            // "MainDataSource". GetConnectionString must be given the same prefix to find these
            // parameters.
            parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterAwsSecretIdCredentialsSuffix}", ParameterAwsSecretIdCredentialsDescription, ParameterAwsSecretIdCredentialsDefault));
            parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterDataSourceSuffix}", ParameterDataSourceDescription, ParameterDataSourceDefault, ConfigParameter.InputTypes.Environment));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterEncryptKeyFileSuffix}", ParameterEncryptKeyFileDescription, ParameterEncryptKeyFileDefault));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterEncryptTypeSuffix}", ParameterEncryptTypeDescription, DatabaseUtility.ParameterEncryptTypeDefault));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterEncryptUserPasswordFileSuffix}", ParameterEncryptUserPasswordFile, ParameterEncryptUserPasswordFileDefault));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterInitialCatalogSuffix}", ParameterInitialCatalogDescription, ParameterInitialCatalogDefault));
			// Limits are given as default, lower bound and upper bound. Connect timeout is 15
			// within 15 to 60 seconds. Max pool size is 100 and min pool size is 1, both within 1
			// to 100.
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterConnectTimeoutSuffix}", ParameterConnectTimeoutDescription, new ConfigParameterIntegerLimits(ParameterConnectTimeoutDefault, 15, 60), ConfigParameter.ParameterType.Integer32));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterMaxDotNetPoolSizeSuffix}", ParameterMaxDotNetPoolSizeDescription, new ConfigParameterIntegerLimits(ParameterMaxDotNetPoolSizeDefault, 1, 100), ConfigParameter.ParameterType.Integer32));
			parameters.Add(new ConfigParameter($"{dbPrefix}{ParameterMinDotNetPoolSizeSuffix}", ParameterMinDotNetPoolSizeDescription, new ConfigParameterIntegerLimits(ParameterMinDotNetPoolSizeDefault, 1, 100), ConfigParameter.ParameterType.Integer32));
			parameters.Add(new BoolConfigParameter($"{dbPrefix}{ParameterMultipleActiveResultSets}", ParameterMultipleActiveResultSetsDescription, ParameterMultipleActiveResultSetsDefault));
			parameters.Add(new BoolConfigParameter($"{dbPrefix}{ParameterTrustServerCertificate}", ParameterTrustServerCertificateDescription, ParameterTrustServerCertificateDefault));
		}


		/// <summary>
		/// Builds a connection string from the configuration parameters, using the default database prefix.
		///
		/// NOTE: Only use this method for the common database from the utility, and not by individual applications since each app will have its own prefix.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static string GetConnectionString(ConfigParameterContainer parameters)
		{
			return GetConnectionString(parameters.DatabasePrefix, parameters);
		}


		/// <summary>
		/// Builds a connection string from the configuration parameters with an explicit database prefix.
		///
		/// NOTE: Only use this method for the common database from the utility, and not by individual applications since each app will have its own prefix.
		/// </summary>
		/// <param name="dbPrefix"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static string GetConnectionString(string dbPrefix, ConfigParameterContainer parameters, bool? applyTrustServerCertificateNullable = null)
		{
            ConfigParameter awsSecretIdCredentials = parameters[$"{dbPrefix}{ParameterAwsSecretIdCredentialsSuffix}"];
            ConfigParameter dataSource = parameters[$"{dbPrefix}{ParameterDataSourceSuffix}"];
			ConfigParameter initialCatalog = parameters[$"{dbPrefix}{ParameterInitialCatalogSuffix}"];
			ConfigParameter encryptType = parameters[$"{dbPrefix}{ParameterEncryptTypeSuffix}"];
			ConfigParameter encryptKeyFile = parameters[$"{dbPrefix}{ParameterEncryptKeyFileSuffix}"];
			ConfigParameter encryptUserPasswordFile = parameters[$"{dbPrefix}{ParameterEncryptUserPasswordFileSuffix}"];
			ConfigParameter connectTimeout = parameters[$"{dbPrefix}{ParameterConnectTimeoutSuffix}"];
			ConfigParameter maxDotNetPoolSize = parameters[$"{dbPrefix}{ParameterMaxDotNetPoolSizeSuffix}"];
			ConfigParameter minDotNetPoolSize = parameters[$"{dbPrefix}{ParameterMinDotNetPoolSizeSuffix}"];
			ConfigParameter multipleActiveResultSets = parameters[$"{dbPrefix}{ParameterMultipleActiveResultSets}"];
			ConfigParameter TrustServerCertificate = parameters[$"{dbPrefix}{ParameterTrustServerCertificate}"];

            string awsSecretIdCredentialsString = awsSecretIdCredentials?.ValueString;
            string dataSourceString     = dataSource?.ValueString;
			string initialCatalogString = initialCatalog?.ValueString;
			string encryptTypeString = encryptType?.ValueString;
			string encryptKeyFileString = encryptKeyFile?.ValueString;
			string encryptUserPasswordFileString = encryptUserPasswordFile?.ValueString;
			// The string values above tolerate a missing parameter through ?. and end up null.
			// These integer and boolean values are read without that check, so the parameters must
			// be registered under this same prefix.
			int connTimeout = connectTimeout.ValueInt;
			int maxNetDotPoolSize = maxDotNetPoolSize.ValueInt;
			int minNetDotPoolSize = minDotNetPoolSize.ValueInt;
			bool isMARS = multipleActiveResultSets.ValueBool;
			// A non-null argument overrides the configured TrustServerCertificate flag; null falls
			// back to the configuration.
			bool applyTrustServerCertificate = applyTrustServerCertificateNullable ?? TrustServerCertificate.ValueBool;
            string result = BuildConnectionString(dataSourceString, initialCatalogString, encryptTypeString, encryptKeyFileString, encryptUserPasswordFileString, connTimeout, maxNetDotPoolSize, minNetDotPoolSize, isMARS, awsSecretIdCredentialsString);

			// The flag is applied outside BuildConnectionString, so the five-argument overload
			// never adds it.
			if(applyTrustServerCertificate)
			{
				result += TrustServerCertificateKeyValue;
			}

			return result;
		}



		/// <summary>
		/// Get the connection string from explicitly specified parameters and system defaults.  Defaults will include min pool size = 1, max pool size = 100, command timeout = 15, allow multiple result sets = true.
		/// </summary>
		/// <param name="dataSource"></param>
		/// <param name="initialCatalog"></param>
		/// <param name="encryptType"></param>
		/// <param name="encryptKeyFile"></param>
		/// <param name="encryptUserPasswordFile"></param>
		/// <returns></returns>
		public static string GetConnectionString(string dataSource, string initialCatalog, string encryptType, string encryptKeyFile, string encryptUserPasswordFile)
		{
			// This uses a 15-second connect timeout, max pool 100, min pool 1 and MARS on.
			// Credentials come only from the encrypted files.
			return BuildConnectionString(dataSource, initialCatalog, encryptType, encryptKeyFile, encryptUserPasswordFile, DatabaseUtility.ParameterConnectTimeoutDefault, DatabaseUtility.ParameterMaxDotNetPoolSizeDefault, 1, true);
		}

        /// <summary>
        /// Initialize the database connection if it's currently in "allocated" state.  Will throw an exception if initializing fails.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="connectionString"></param>
        public static void OpenConnection<T>(ref T connection, string connectionString) where T : class, IDbConnection, new()
		{
			// The connection is passed by ref so that a newly created instance reaches the caller.
			if(connection == null)
			{
				connection = new T();
			}

			// Common in situations where the database takes a few minutes to reboot. 'connection.State' returns ConnectionState.Broken.
			// Closing the connection and attempting to reopen it works in this case.
			if(connection.State == ConnectionState.Broken)
			{
				// Close moves a broken connection to Closed, which lets the check below reopen it.
				connection.Close();
			}

			// Open or connecting connections are left as they are. The connection string is
			// assigned only while closed, since SqlConnection rejects a change on a connection
			// that is not closed.
			if(connection.State == ConnectionState.Closed)
			{
				connection.ConnectionString = connectionString;
				connection.Open();
			}
		}


		/// <summary>
		/// Initialize the database connection if it's currently in "allocated" state.  Will throw an exception if initializing fails.
		/// </summary>
		/// <param name="connection"></param>
		public static void OpenConnection(IDbConnection connection)
		{
			// This does the same recovery as the generic overload but never sets the connection
			// string. The connection must already carry one, as the pool's connections do from
			// construction.
			if(connection.State == ConnectionState.Broken)
			{
				connection.Close();
			}

			if(connection.State == ConnectionState.Closed)
			{
				connection.Open();
			}
		}


		/// <summary>
		/// Close the database connection if it's currently open.  Will throw an exception if editing fails.
		/// </summary>
		/// <param name="connection"></param>
		public static void CloseConnection(IDbConnection connection)
		{
			// A null or already closed connection is a no-op, so repeated calls do nothing
			// further.
			if(connection != null && connection.State != ConnectionState.Closed)
			{
				connection.Close();
			}
		}


		/// <summary>
		/// If the exception is a SQL exception, we will return a warning (rating is 2)
		/// </summary>
		/// <param name="ex">The exception that must be fully uncovered.</param>
		public static LoggerLevel GetExceptionLoggerLevel(Exception ex)
		{
			// Only the exception itself and its direct InnerException are examined, so a
			// SqlException nested deeper still yields Error. Outside maintenance mode every
			// exception, including null, yields Error.
			bool mustBeWarning = DatabaseUtility.DatabaseInMaintenanceMode
			                     && ex != null
			                     && (ex is SqlException || ex.InnerException is SqlException);

			return mustBeWarning ? LoggerLevel.Warning : LoggerLevel.Error;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The specific version of the method which can actually be testable without errors.
		/// </summary>
		private static string BuildConnectionString(string dataSource, string initialCatalog, string encryptType, string encryptKeyFile, string encryptUserPasswordFile, int connectTimeout, int maxDotNetPoolSize, int minDotNetPoolSize, bool allowMultipleResultsSets, string awsSecretIdCredentials = null)
        {
			// Only null falls back to the default data source. An empty string is written as "Data
			// Source=;".
			if (dataSource == null)
			{
				dataSource = DatabaseUtility.ParameterDataSourceDefault;
			}
			var sb = new StringBuilder();

			sb.AppendFormat(CultureInfo.InvariantCulture, "Data Source={0};", dataSource);


            // Initial Catalog is omitted for a null or empty value, which leaves the choice of
            // database to the server.
            if (!string.IsNullOrEmpty(initialCatalog))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "Initial Catalog={0};", initialCatalog);
            }

            bool isUsingAwsSecretIdCredentials = false;
            {
                // Credentials are added only when both the key file and the encrypted
                // user-password file are named. Otherwise no User ID or Password is written.
                if (!isUsingAwsSecretIdCredentials && !string.IsNullOrEmpty(encryptKeyFile) && !string.IsNullOrEmpty(encryptUserPasswordFile))
                {
                    try
                    {
                        (var u, var p) = KeyAndSecretCredentials.GetUsernameAndPassword(encryptKeyFile, encryptUserPasswordFile, encryptType, ' ');
                        sb.Append("User ID=" + u + ";Password=" + p + ";");
                    }
                    catch (FormatException ex)
                    {
                        // FormatException is caught first because the general handler below would
                        // otherwise take it. Both handlers wrap the cause as the inner exception
                        // of a DatabaseUtilityException.
                        throw new DatabaseUtilityException("Decrypted data has a formatting failure.", ex);
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseUtilityException("Decryption failure.", ex);
                    }
                }
            }

            // Pool sizes, timeout and MARS are always written. With the defaults the string ends
            // in "Initial Catalog=test_dev;Min Pool Size=1;Max Pool Size=100;Connect
            // Timeout=15;MultipleActiveResultSets=true;".
            sb.Append($"Min Pool Size={minDotNetPoolSize};");
			sb.Append($"Max Pool Size={maxDotNetPoolSize};");
			sb.Append($"Connect Timeout={connectTimeout};");
			// bool.ToString gives "True" or "False", and lowering turns these into "true" or
			// "false".
			sb.Append("MultipleActiveResultSets=" + allowMultipleResultsSets.ToString().ToLower() + ";");

			string connectionString = sb.ToString();

			// Every "Password=...;" value is replaced by asterisks before logging. The user ID and
			// the rest of the string are logged as built.
			LoggerSingleton.Log?.Debug($@"DatabaseUtility.BuildConnectionString - ""{Regex.Replace(connectionString, "Password=[^;]*;", "Password=*****;")}""");

            return connectionString;
		}

		#endregion
	}


	/// <summary>
	/// The DatabaseUtilityException class provides database utility-specific exceptions.
	/// </summary>
	[Serializable()]
	public class DatabaseUtilityException : Exception
	{
		#region Constructors

		/// <summary>
		/// The default constructor.
		/// </summary>
		public DatabaseUtilityException()
		{
		}


		/// <summary>
		/// The constructor for a message.
		/// </summary>
		public DatabaseUtilityException(string msg) : base(msg)
		{
		}


		/// <summary>
		/// The constructor for a message and an inner exception.
		/// </summary>
		public DatabaseUtilityException(string msg, Exception innerEx) : base(msg, innerEx)
		{
		}


		/// <summary>
		/// Serialization constructor.
		/// </summary>
		protected DatabaseUtilityException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

		#endregion
	}
}
