using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using Core = MivoRia.Common.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Defines the <see cref="FeederClickHouseCluster" />
	/// </summary>
	[DataContract]
	[CPDataContract(AllowProtoBufSerialization = true, AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
	[ProtoContract]
	public class FeederClickHouseCluster : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederClickHouseCluster>, IName, IKey, IIsActive
	{
		/// <summary>
		/// Defines the ClassName
		/// </summary>
		private const string ClassName = "FeederClickHouseCluster";

		/// <summary>
		/// Defines the CurrentVersionValue
		/// </summary>
		public const byte CurrentVersionValue = 2;

		/// <summary>
		/// Defines the RandomizeVersionKey
		/// </summary>
		public const string RandomizeVersionKey = "FeederClickHouseCluster.Version";

		/// <summary>
		/// Defines the _encryptUtility
		/// </summary>
		private static readonly EncryptUtility _encryptUtility = new EncryptUtility(EncryptUtility.Choice.Aes256);

		/// <summary>
		/// Defines the _lockDecrypt
		/// </summary>
		private static readonly object _lockDecrypt = new object();

		/// <summary>
		/// Defines the _connectionString
		/// </summary>
		[SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
		private string _connectionString;

		/// <summary>
		/// Gets or sets the ChangeDate
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(7)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the ConnectionString
		/// NOTE: When the Connection String is retrieved an the password exists it will make sure to make the correct replacments for the connection string.<br />
		/// For that reason this must be marked as version 2 because {0} must not be replaced by 1.4.x feeders otherwise password is not parsed correctly
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(Version = 2)]
		[ProtoMember(9)]
		public string ConnectionString { get; set; }

		/// <summary>
		/// Gets or sets the ConnectionStringPassword
		/// </summary>
		[DataMember]
		[ProtoMember(10)]
		[Core.IO.AutoMember(MonitorDisplayOverride = nameof(GetMonitorContentHidePassword), Version = 2)]
		public byte[] ConnectionStringPassword { get; set; }

		/// <summary>
		/// Gets or sets the ConnectionStringPasswordKey
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(DoMonitor = false, DoMonitorPivoted = false, Version = 2)]
		[ProtoMember(11)]
		public byte[] ConnectionStringPasswordKey { get; set; }

		/// <summary>
		/// Gets or sets the ClusterFlags
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(6)]
		public AvailableClickHouseClusterFlags ClusterFlags { get; set; }

		/// <summary>
		/// Gets the CountAssociatedClickHouseCluster
		/// </summary>
		public int CountAssociatedClickHouseCluster => ListAssociatedClickHouseCluster?.Count ?? 0;

		/// <summary>
		/// Gets or sets the Description
		/// </summary>
		[DataMember]
		[ProtoMember(4)]
		[Core.IO.AutoMember]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the HostName
		/// </summary>
		[DataMember]
		[ProtoMember(3)]
		[Core.IO.AutoMember(RndHasValuePercentage = 100)]
		public string HostName { get; set; }

		/// <summary>
		/// Gets or sets the Id
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndMinValue = 1)]
		[ProtoMember(1)]
		public short Id { get; set; }

		/// <summary>
		/// Gets or sets the IsActive
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[ProtoMember(5)]
		public bool IsActive { get; set; }

		/// <summary>
		/// Gets or sets the ListAssociatedClickHouseCluster
		/// </summary>
		[DataMember]
		[ProtoMember(8)]
		[Core.IO.AutoMember(RndHasValuePercentage = 50, MaxArrayItems = 25)]
		[Core.IO.AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		public List<FeederAssociatedClickHouseCluster> ListAssociatedClickHouseCluster { get; set; }

		/// <summary>
		/// Gets or sets the Name
		/// </summary>
		[DataMember]
		[ProtoMember(2)]
		[Core.IO.AutoMember(RndHasValuePercentage = 100)]
		public string Name { get; set; }

		/// <summary>
		/// Gets the SerializeUsingProtobuf
		/// </summary>
		public override bool SerializeUsingProtobuf => true;

		/// <summary>
		/// Gets the CurrentVersion
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets the Key
		/// </summary>
		public object Key => Id;

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederClickHouseCluster"/> class.
		/// </summary>
		public FeederClickHouseCluster()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederClickHouseCluster"/> class.
		/// </summary>
		/// <param name="cluster">The cluster<see cref="ClickHouseCluster"/></param>
		public FeederClickHouseCluster(ClickHouseCluster cluster)
		{
			// The password and key arrays are assigned as references, not copied, so later changes
			// to the source cluster's arrays show up here.
			ConnectionString = cluster.ConnectionString;
			ConnectionStringPassword = cluster.ConnectionStringPassword;
			ConnectionStringPasswordKey = cluster.ConnectionStringPasswordKey;
			ChangeDate = cluster.ChangeDate;
			// Flags are cast bit for bit; unknown bits from the database are kept and compare in
			// equality.
			ClusterFlags = (AvailableClickHouseClusterFlags)cluster.ClusterFlags;
			Description = cluster.Description;
			Name = cluster.Name;
			HostName = cluster.HostName;
			Id = cluster.Id;
			// Only the Active status maps to true.
			IsActive = cluster.StatusTypeId == (byte)AvailableStatusType.Active;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederClickHouseCluster"/> class.
		/// </summary>
		/// <param name="copyFrom">The copyFrom<see cref="FeederClickHouseCluster"/></param>
		public FeederClickHouseCluster(FeederClickHouseCluster copyFrom) : base(copyFrom)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederClickHouseCluster"/> class.
		/// </summary>
		/// <param name="id">The id<see cref="short"/></param>
		public FeederClickHouseCluster(short id)
		{
			// Builds a key-only instance, as for lookups; it does not pass IsDataValid until Name
			// is set.
			Id = id;
		}

		/// <summary>
		/// The GetVersionParameters
		/// </summary>
		/// <param name="version">The version<see cref="byte"/></param>
		/// <param name="parameters">The parameters<see cref="IDictionary{string, RandomizeParameter}"/></param>
		/// <returns>The <see cref="IDictionary{string, RandomizeParameter}"/></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Version 2 members (connection string, password, key) are only randomized when the
			// requested version is 2 or above.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// The Equals
		/// </summary>
		/// <param name="other">The other<see cref="FeederClickHouseCluster"/></param>
		/// <returns>The <see cref="bool"/></returns>
		public bool Equals(FeederClickHouseCluster other) => ObjectUtility.AutoMemberEquals(this, other);

		/// <summary>
		/// Determines whether this instance is data valid.
		/// </summary>
		/// <returns>A bool result if the instance is valid.</returns>
		public bool IsDataValid()
		{
			// Host name and connection string are not required for validity; only a positive Id
			// and a non-empty Name.
			return Id > 0 && string.IsNullOrEmpty(Name) == false;
		}

		/// <summary>
		/// Adds the associated click house cluster.
		/// </summary>
		/// <param name="associatedClickHouseCluster">The associated click house cluster.</param>
		public void AddAssociatedClickHouseCluster(AssociatedClickHouseCluster associatedClickHouseCluster)
		{
			// The list is created lazily, so callers elsewhere must still expect null when nothing
			// was added.
			if (ListAssociatedClickHouseCluster == null)
			{
				ListAssociatedClickHouseCluster = new List<FeederAssociatedClickHouseCluster>();
			}

			ListAssociatedClickHouseCluster.Add(new FeederAssociatedClickHouseCluster(associatedClickHouseCluster));
		}

		/// <summary>
		/// Use this to set the password for the cluster configuration. It will make sure to encrypt everything using underlying EncryptUtility in this class to encrypt and decrypt the password and key.
		/// <see cref="GetConnectionString()" /> to get the decrypted connection string.
		/// </summary>
		/// <param name="password">The password to set to the server password data members</param>
		public void SetPassword(string password)
		{
			// The lock is shared with GetConnectionString and guards the single static
			// EncryptUtility, whose OutputKeyFiles setting is changed here.
			lock (_lockDecrypt)
			{
				_encryptUtility.OutputKeyFiles = false;
				// Each call creates a new key, so password and key are always replaced together;
				// setting only one would make decryption fail.
				ConnectionStringPassword = _encryptUtility.Encrypt(password, out var key);
				ConnectionStringPasswordKey = key;
			}
		}

		/// <summary>
		/// Determines whether this instance is system cluster.
		/// </summary>
		/// <returns>
		/// a result if the system cluster
		/// </returns>
		public bool IsSystemCluster()
		{
			// Returns false if the list is null or empty, and only the first associated entry decides
			// the result.
			return ListAssociatedClickHouseCluster != null
				&& ListAssociatedClickHouseCluster.Count > 0
				&& ListAssociatedClickHouseCluster[0].ObjectTypeId == AvailableObjectType.SystemDatabase;
		}

		/// <summary>
		/// Gets the monitor content hide password.
		/// </summary>
		/// <returns>
		/// A masked password for display.
		/// </returns>
		public string GetMonitorContentHidePassword()
		{
			// Masks the encrypted bytes in monitor output; null for no password, so an empty and a
			// missing password look the same.
			return ConnectionStringPassword == null || ConnectionStringPassword.Length == 0 ? null : "****";
		}

		/// <summary>
		/// Gets the decrypted connection string for the server.
		/// </summary>
		/// <returns>
		/// The connection string.
		/// </returns>
		public string GetConnectionString()
		{
			lock (_lockDecrypt)
			{
				// The decrypted string is cached per instance and never cleared, so changing
				// ConnectionString or calling SetPassword after the first call does not change the
				// result.
				if (string.IsNullOrEmpty(_connectionString))
				{
					// Decrypts only when password, key and a {0} placeholder are all present;
					// ConnectionString itself must not be null here or Contains throws.
					if (ConnectionStringPassword != null
						&& ConnectionStringPassword.Length > 0
						&& ConnectionStringPasswordKey != null
						&& ConnectionStringPasswordKey.Length > 0
						&& ConnectionString.Contains("{0}"))
					{
						var decrypted = _encryptUtility.Decrypt(ConnectionStringPassword, ConnectionStringPasswordKey);
						// Any other brace in the connection string is read as a format item, so
						// literal braces must be doubled, e.g. "pwd={0}" with "abc" gives
						// "pwd=abc".
						_connectionString = string.Format(ConnectionString, Encoding.UTF8.GetString(decrypted));
					}
					else
					{
						// Without a complete password or placeholder the stored string is used as
						// is, so a {0} is left unreplaced.
						_connectionString = ConnectionString;
					}
				}
			}

			// Returned outside the lock, so with a null or empty ConnectionString every call
			// rechecks and returns that value.
			return _connectionString;
		}

		/// <summary>
		/// Defines the <see cref="AvailableClickHouseClusterFlags" />
		/// </summary>
		[Flags]
		public enum AvailableClickHouseClusterFlags
		{
			/// <summary>
			/// Defines the IsDedicated
			/// </summary>
			IsDedicated = 1 << 0,

			/// <summary>
			/// Defines the IsLocked
			/// </summary>
			IsLocked = 1 << 1,
		}
	}
}
