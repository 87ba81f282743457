using System;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Feeder class for the <see cref="ObjectStorageDetails"/> class.
	/// </summary>
	[DataContract]
	[CPDataContract(ProtoContractContext="Internal", AllowByteKeySerialization=false, AllowProtoBufSerialization=true)]
	[ProtoContract]
	public class FeederObjectStorageDetails : BaseVersionedDataAutoMember, IEquatable<FeederObjectStorageDetails>, IKey, IName
	{
		#region Constants & Statics

		/// <summary>
		/// Used only as a fixed label for this type; changing it does not affect serialization.
		/// </summary>
		private const string ClassName = "FeederObjectStorageDetails";

		/// <summary>
		/// Define the current version number for this class.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		#endregion

		#region Type

		/// <summary>
		/// Bit flags: values combine, so new members must be powers of two. A stored value of 3
		/// means both capture data and session replay.
		/// </summary>
		[Flags]
		public enum AvailableObjectStorageUsage
		{
			/// <summary>
			/// This object storage is not used for anything (e.g., stores data is no data storage).
			/// </summary>
			None = 0,

			/// <summary>
			/// This object storage is used for capture data is applicable.
			/// </summary>
			CaptureData = 1,

			/// <summary>
			/// This object storage is used for session replay is applicable.
			/// </summary>
			SessionReplay = 2
		}

		#endregion
		#region Alpha_Fields

		private bool _hasConstructedFactory;

		#endregion
		#region Alpha_Properties

		/// <summary>
		/// This is encrypted.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(1)]
		public byte[] ApiKey { get; set; }

		/// <summary>
		/// This is encrypted.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(2)]
		public byte[] ApiSecret { get; set; }

		/// <summary>
		/// An empty or null bucket name keeps the entry out of the name lookup and the session
		/// replay list built by the job.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(3)]
		public string BucketName { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(4)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Key shared by both encrypted credentials; null means no credentials can be read back,
		/// even if the encrypted fields are set.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(5)]
		public byte[] EncryptionKey { get; set; }

		/// <summary>
		/// Also the feeder key, returned boxed by Key.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(6)]
		public int Id { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(7)]
		public string Name { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(8)]
		public AvailableObjectStorageProvider Provider { get; set; }

		/// <summary>
		/// UsageFlags tests below use bitwise AND, so any combination of set bits is honored.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(9)]
		public string Region { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(10)]
		public string ServerUrl { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(11)]
		public AvailableObjectStorageUsage UsageFlags { get; set; }

		/// <summary>
		/// Returns <see cref="true"/> if this is used for capture data storage.
		/// </summary>
		public bool IsUsedForCaptureData { get { return (0 < (UsageFlags & AvailableObjectStorageUsage.CaptureData)); } }

		/// <summary>
		/// Returns <see cref="true"/> if this is used for session replay data storage.
		/// </summary>
		public bool IsUsedForSessionReplay { get { return (0 < (UsageFlags & AvailableObjectStorageUsage.SessionReplay)); } }

		#endregion
		#region CPFile_Properties

		/// <summary>
		/// True if this class and its subclasses must serialize using protobuf.
		/// </summary>
		public override bool SerializeUsingProtobuf { get { return (true); } }

		/// <summary>
		/// Gets the value of <see cref="CurrentVersionValue"/> (public members must not be static, see <see cref="BaseVersionedDataAutoMember.CurrentVersion"/>).
		/// </summary>
		public override byte CurrentVersion { get { return (CurrentVersionValue); } }

		#endregion
		#region IKey_Properties

		public object Key { get { return (Id); } }

		#endregion
		#region Alpha_Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederObjectStorageDetails()
		{
		}

		/// <summary>
		/// Copies the encrypted byte arrays as they are; no decryption happens here. Provider and
		/// usage flags are plain casts, so unknown numbers pass through unchecked.
		/// </summary>
		public FeederObjectStorageDetails(ObjectStorageDetails storageDetails)
		{
			ApiKey = storageDetails.ApiKey;
			ApiSecret = storageDetails.ApiSecret;
			BucketName = storageDetails.BucketName;
			ChangeDate = storageDetails.ChangeDate;
			EncryptionKey = storageDetails.EncryptionKey;
			Id = storageDetails.Id;
			Name = storageDetails.Name;
			Provider = (AvailableObjectStorageProvider)storageDetails.ProviderId;
			Region = storageDetails.Region;
			ServerUrl = storageDetails.ServerUrl;
			UsageFlags = (AvailableObjectStorageUsage)storageDetails.UsageFlags;
		}

		#endregion
		#region Alpha_PublicMethods

		/// <summary>
		/// Fixed id of 1 and both usage flags set, so the instance lands in the session replay list
		/// once fed.
		/// </summary>
		public static FeederObjectStorageDetails GetTestInstance(string name, string bucketName)
		{
			var feeder = new FeederObjectStorageDetails()
			{
				Id = 1,
				BucketName = bucketName,
				Name = name,
				Provider = AvailableObjectStorageProvider.WhiteAmazonS3,
				Region = "default-region",
				ServerUrl = "http://localhost:9898",
				UsageFlags = AvailableObjectStorageUsage.CaptureData | AvailableObjectStorageUsage.SessionReplay,
			};
			// Encrypting here means GetKeyAndSecret round-trips the same two strings.
			feeder.SetKeyAndSecret("mickeymouse", "hunter22");
			return (feeder);
		}

		/// <summary>
		/// Returns an api key and api secret tuple (or null if there's none).
		/// </summary>
		public (string ApiKey, string ApiSecret) GetKeyAndSecret()
		{
			// Without the key nothing can be decrypted, so both parts come back null even if
			// encrypted bytes are present.
			if (EncryptionKey == null)
				return (null, null);

			var encryptUtility = new EncryptUtility(EncryptUtility.Choice.Aes256);
			string akey = null;
			string bkey = null;
			// Each part is decrypted only if present, so a key without a secret returns (key,
			// null).
			if (ApiKey != null)
				akey = Encoding.UTF8.GetString(encryptUtility.Decrypt(ApiKey, EncryptionKey));
			if (ApiSecret != null)
				bkey = Encoding.UTF8.GetString(encryptUtility.Decrypt(ApiSecret, EncryptionKey));
			return (akey, bkey);
		}

		/// <summary>
		/// Sets the api key and api secret tuple.
		/// </summary>
		public void SetKeyAndSecret(string apiKey, string apiSecret)
		{
			var encryptUtility = new EncryptUtility(EncryptUtility.Choice.Aes256);
			// When only the secret is given, its own generated key becomes EncryptionKey. When
			// both are null, EncryptionKey keeps its previous value.
			if (apiKey == null)
			{
				ApiKey = null;
				if (apiSecret == null)
				{
					ApiSecret = null;
				}
				else
				{
					ApiSecret = encryptUtility.Encrypt(apiSecret, out byte[] encKey2);
					EncryptionKey = encKey2;
				}
			}
			else
			{
				// The key generated for the api key is reused for the secret, because one
				// EncryptionKey field must decrypt both.
				ApiKey = encryptUtility.Encrypt(apiKey, out byte[] encKey);
				// And they must share the same encryption key (same initialization vector).
				EncryptionKey = encKey;
				if (apiSecret == null)
				{
					ApiSecret = null;
				}
				else
				{
					ApiSecret = encryptUtility.Encrypt(Encoding.UTF8.GetBytes(apiSecret), encKey);
				}
			}
		}

		/// <summary>
		/// A decryption exception is swallowed here, and the flag is only set on that failure path.
		/// </summary>
		private void ConstructFactory()
		{
			try
			{
				var (akey, bkey) = GetKeyAndSecret();
			}
			catch (Exception)
			{
				_hasConstructedFactory = true;
			}
		}

		/// <summary>
		/// Returns whether the two objects are equal.
		/// </summary>
		public bool Equals(FeederObjectStorageDetails other)
		{
			return (ObjectUtility.AutoMemberEquals(this, other));
		}

		#endregion
	}
}
