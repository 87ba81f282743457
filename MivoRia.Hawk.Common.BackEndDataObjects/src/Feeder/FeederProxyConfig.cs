using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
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
	/// Defines the <see cref="FeederProxyConfig" />
	/// </summary>
	[DataContract]
	[CPDataContract(81)]
	public class FeederProxyConfig : BaseVersionedDataAutoMember, IDataValidator, IJsonReaderWriterByteDictionary, IEquatable<FeederProxyConfig>, IName, IKey, IIsActive, ICloneable
	{
		/// <summary>
		/// Defines the ClassName
		/// </summary>
		private const string ClassName = "FeederProxyConfig";

		/// <summary>
		/// Defines the CurrentVersionValue
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// Defines the RandomizeVersionKey
		/// </summary>
		public const string RandomizeVersionKey = "FeederProxyConfig.Version";

		#region JSON Keys - Byte

		/// <summary>
		/// Byte keys identify members in the compact form; changing or reusing one breaks reading
		/// data written earlier.
		/// </summary>
		private const byte ByteKeyId = 1;
		private const byte ByteKeyName = 2;
		private const byte ByteKeyDescription = 3;
		private const byte ByteKeyDivisionId = 4;
		private const byte ByteKeyIsActive = 5;
		private const byte ByteKeyProxyType = 6;
		private const byte ByteKeyProxyUrl = 7;
		private const byte ByteKeyProxyBypassUrl = 8;
		private const byte ByteKeyChangeDate = 9;
		private const byte ByteKeyCreateDate = 10;
		private const byte ByteKeyListAuthentications = 11;

		#endregion JSON Keys - Byte

		#region JSON Keys - Json

		/// <summary>
		/// Short names keep the JSON compact; they are the wire names, so renaming one breaks
		/// reading stored or sent data.
		/// </summary>
		private const string JsonKeyId = "Id";
		private const string JsonKeyName = "N";
		private const string JsonKeyDescription = "D";
		private const string JsonKeyDivisionId = "DI";
		private const string JsonKeyIsActive = "IA";
		private const string JsonKeyProxyType = "PT";
		private const string JsonKeyProxyUrl = "PU";
		private const string JsonKeyProxyBypassUrl = "PBU";
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyCreateDate = "CRD";
		private const string JsonKeyListAuthentications = "LAI";

		#endregion JSON Keys - Json

		/// <summary>
		/// Gets or sets the Id
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndMinValue = 1)]
		[CPMember(ByteKeyId)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the Name
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(RndHasValuePercentage = 100)]
		[CPMember(ByteKeyName)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Description
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember]
		[CPMember(ByteKeyDescription)]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the DivisionId
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyDivisionId)]
		public int DivisionId { get; set; }

		/// <summary>
		/// Gets or sets the IsActive
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyIsActive)]
		public bool IsActive { get; set; }

		/// <summary>
		/// Gets or sets the ProxyType
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyProxyType)]
		public AvailableProxyConfigType ProxyType { get; set; }

		/// <summary>
		/// Gets or sets the ProxyUrl
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyProxyUrl)]
		public string ProxyUrl { get; set; }

		/// <summary>
		/// Gets or sets the ProxyBypassUrl
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyProxyBypassUrl)]
		public string ProxyBypassUrl { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyChangeDate)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyCreateDate)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the ListAuthentications
		/// </summary>
		[DataMember]
		[Core.IO.AutoMember(MonitorDisplayOverride = nameof(GetMonitorListAuthenticationValues), RndName = "$Value", RndHasValuePercentage = 100)]
		[CPMember(ByteKeyListAuthentications)]
		public List<FeederAuthentication> ListAuthentications { get; set; }

		/// <summary>
		/// Gets the CurrentVersion
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets the Key
		/// </summary>
		public object Key => Id;

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederProxyConfig"/> class.
		/// </summary>
		public FeederProxyConfig()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederProxyConfig"/> class.
		/// </summary>
		/// <param name="proxyConfig">The proxyConfig<see cref="MivoRia.Hawk.Common.DataObjectsEF.ProxyConfig"/></param>
		public FeederProxyConfig(ProxyConfig proxyConfig)
		{
			// ListAuthentications is not filled from the database row; callers add entries through
			// AddAuthentication.
			Id = proxyConfig.Id;
			Name = proxyConfig.Name;
			Description = proxyConfig.Description;
			DivisionId = proxyConfig.DivisionId;
			// Only the Active status maps to true.
			IsActive = proxyConfig.StatusTypeId == (byte)AvailableStatusType.Active;
			ProxyType = (AvailableProxyConfigType)proxyConfig.ProxyTypeId;
			ProxyUrl = proxyConfig.ProxyUrl;
			ProxyBypassUrl = proxyConfig.ProxyBypassUrl;
			ChangeDate = proxyConfig.ChangeDate;
			CreateDate = proxyConfig.CreateDate;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederProxyConfig"/> class.
		/// </summary>
		/// <param name="copyFrom">The copyFrom<see cref="FeederProxyConfig"/></param>
		public FeederProxyConfig(FeederProxyConfig copyFrom) : base(copyFrom)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederProxyConfig"/> class.
		/// </summary>
		/// <param name="id">The id<see cref="int"/></param>
		public FeederProxyConfig(int id)
		{
			// Key-only instance; IsDataValid stays false until Name is set.
			Id = id;
		}

		/// <summary>
		/// The SupportsAuthentication
		/// </summary>
		/// <returns>The <see cref="bool"/></returns>
		public bool SupportsAuthentication()
		{
			// TCP and PAC types take no credentials; every other proxy type, including ones added
			// later, counts as supporting authentication.
			return ProxyType != AvailableProxyConfigType.TCP && ProxyType != AvailableProxyConfigType.PAC;
		}

		/// <summary>
		/// The GetMonitorListAuthenticationValues
		/// </summary>
		/// <param name="format">The format<see cref="MonitorFormat"/></param>
		/// <param name="isPivoted">The isPivoted<see cref="bool"/></param>
		/// <returns>The <see cref="string"/></returns>
		public string GetMonitorListAuthenticationValues(MonitorFormat format, bool isPivoted)
		{
			// Authentications are shown only in pivoted string output; every other format or an
			// empty list yields null.
			if (!isPivoted || ListAuthentications == null || format != MonitorFormat.String)
			{
				return default;
			}

			return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListAuthentications);
		}

		/// <summary>
		/// The GetVersionParameters
		/// </summary>
		/// <param name="version">The version<see cref="byte"/></param>
		/// <param name="parameters">The parameters<see cref="IDictionary{string, RandomizeParameter}"/></param>
		/// <returns>The <see cref="IDictionary{string, RandomizeParameter}"/></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Version 1 is current, so every randomized member applies at any version.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// The Equals
		/// </summary>
		/// <param name="other">The other<see cref="FeederProxyConfig"/></param>
		/// <returns>The <see cref="bool"/></returns>
		public bool Equals(FeederProxyConfig other) => ObjectUtility.AutoMemberEquals(this, other);

		/// <summary>
		/// Determines whether this instance is data valid.
		/// </summary>
		/// <returns>
		/// A bool value to indicate if the instance is valid.
		/// </returns>
		public bool IsDataValid()
		{
			// Proxy URL and type are not checked; only a positive Id and a non-empty Name.
			return Id > 0 && string.IsNullOrEmpty(Name) == false;
		}

		/// <summary>
		/// Adds the authentication.
		/// </summary>
		/// <param name="authentication">The authentication.</param>
		internal void AddAuthentication(FeederAuthentication authentication)
		{
			// Lazy creation; the list stays null when nothing has been added.
			if (ListAuthentications == null)
			{
				ListAuthentications = new List<FeederAuthentication>();
			}

			ListAuthentications.Add(authentication);
		}

		/// <summary>
		/// The read.
		/// </summary>
		/// <param name="reader">The reader<see cref="BinaryReader"/>.</param>
		public override void Read(BinaryReader reader)
		{
			// The base version data is read first and then the byte-key body, the same order Write
			// uses.
			base.Read(reader);

			JsonObject.ReadByteBson(this, reader);
		}

		/// <summary>
		/// The write.
		/// </summary>
		/// <param name="writer">The writer<see cref="BinaryWriter"/>.</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// Writes the byte-key body after the base data, the reverse of Read; the order must
			// match or the stream is misread.
			JsonObject.WriteByteBson(this, writer, true, 4);
		}

		#region Serialization

		#region JSON - Compressed

		#region Byte

		/// <summary>
		/// The read.
		/// </summary>
		/// <param name="reader">The reader<see cref="IDictionary{byte, JsonObject}"/></param>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			// Reads every member by byte key; these must match the keys in the byte Write below.
			var json = new JsonByteDeserializer(reader);

			Id = json.GetInt(ByteKeyId);
			Name = json.GetString(ByteKeyName);
			Description = json.GetString(ByteKeyDescription);
			DivisionId = json.GetInt(ByteKeyDivisionId);
			IsActive = json.GetBool(ByteKeyIsActive);
			// Written as one byte, so enum values above 255 would be cut short on write and come
			// back as a different type.
			ProxyType = (AvailableProxyConfigType)json.GetByte(ByteKeyProxyType);
			ProxyUrl = json.GetString(ByteKeyProxyUrl);
			ProxyBypassUrl = json.GetString(ByteKeyProxyBypassUrl);
			ChangeDate = json.GetDateTime(ByteKeyChangeDate);
			CreateDate = json.GetDateTime(ByteKeyCreateDate);
			// The list is read through an out parameter and then assigned; an absent entry leaves
			// whatever the deserializer returns, such as null.
			json.GetListWithObjects(ByteKeyListAuthentications, out List<FeederAuthentication> listAuthentications);
			ListAuthentications = listAuthentications;
		}

		/// <summary>
		/// The write.
		/// </summary>
		/// <param name="writer">The writer<see cref="IDictionary{byte, JsonObject}"/></param>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			// Entry keys and casts must match the byte Read above member for member.
			var builder = new JsonSerializationByteBuilder(writer);

			builder
				.AddEntry(ByteKeyId, Id)
				.AddEntry(ByteKeyName, Name)
				.AddEntry(ByteKeyDescription, Description)
				.AddEntry(ByteKeyDivisionId, DivisionId)
				.AddEntry(ByteKeyIsActive, IsActive)
				.AddEntry(ByteKeyProxyType, (byte)ProxyType)
				.AddEntry(ByteKeyProxyUrl, ProxyUrl)
				.AddEntry(ByteKeyProxyBypassUrl, ProxyBypassUrl)
				.AddEntry(ByteKeyChangeDate, ChangeDate)
				.AddEntry(ByteKeyCreateDate, CreateDate)
				.AddEntry(ByteKeyListAuthentications, ListAuthentications);
		}

		#endregion Byte

		#region Json

		/// <summary>
		/// The read.
		/// </summary>
		/// <param name="reader">The reader<see cref="IDictionary{string, JsonObject}"/></param>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Same fields as the byte form, keyed by the short JSON names instead.
			var json = new JsonDeserializer(reader);

			Id = json.GetInt(JsonKeyId);
			Name = json.GetString(JsonKeyName);
			Description = json.GetString(JsonKeyDescription);
			DivisionId = json.GetInt(JsonKeyDivisionId);
			IsActive = json.GetBool(JsonKeyIsActive);
			// ProxyType again travels as a byte, matching the cast in the JSON Write.
			ProxyType = (AvailableProxyConfigType)json.GetByte(JsonKeyProxyType);
			ProxyUrl = json.GetString(JsonKeyProxyUrl);
			ProxyBypassUrl = json.GetString(JsonKeyProxyBypassUrl);
			ChangeDate = json.GetDateTime(JsonKeyChangeDate);
			CreateDate = json.GetDateTime(JsonKeyCreateDate);
			json.GetListWithObjects(JsonKeyListAuthentications, out List<FeederAuthentication> listAuthentications);
			ListAuthentications = listAuthentications;
		}

		/// <summary>
		/// The write.
		/// </summary>
		/// <param name="writer">The writer<see cref="IDictionary{string, JsonObject}"/></param>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Keys and casts must stay in step with the JSON Read above.
			var builder = new JsonSerializationBuilder(writer);

			builder
				.AddEntry(JsonKeyId, Id)
				.AddEntry(JsonKeyName, Name)
				.AddEntry(JsonKeyDescription, Description)
				.AddEntry(JsonKeyDivisionId, DivisionId)
				.AddEntry(JsonKeyIsActive, IsActive)
				.AddEntry(JsonKeyProxyType, (byte)ProxyType)
				.AddEntry(JsonKeyProxyUrl, ProxyUrl)
				.AddEntry(JsonKeyProxyBypassUrl, ProxyBypassUrl)
				.AddEntry(JsonKeyChangeDate, ChangeDate)
				.AddEntry(JsonKeyCreateDate, CreateDate)
				.AddEntry(JsonKeyListAuthentications, ListAuthentications);
		}

		#endregion Json

		#endregion JSON - Compressed

		#endregion Serialization

		/// <summary>
		/// Defines the <see cref="ObjectProxyConfigPair" />
		/// </summary>
		public class ObjectProxyConfigPair
		{
			/// <summary>
			/// Gets or sets the ProxyConfigId
			/// </summary>
			public int ProxyConfigId { get; set; }

			/// <summary>
			/// Gets or sets the ObjectId
			/// </summary>
			public long ObjectId { get; set; }
		}
	}
}
