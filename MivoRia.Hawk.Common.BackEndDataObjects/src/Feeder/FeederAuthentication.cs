/*
 * Holds one stored credential record and converts it between several forms. The record has an
 * alias, an encrypted username, password and key, an authentication type, a division, and the
 * object it is bound to. It can be built from an entity object or another instance, written to and
 * read from string-keyed and byte-keyed JSON dictionaries and a versioned binary stream, rendered
 * as HTML monitor tables, and filled with random values for tests. Username and password are kept
 * only as encrypted bytes. SetUsernameAndPassword produces both the encrypted bytes and the key.
 * The Internal properties decrypt with that key, and fall back to the override strings when the
 * bytes are null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>Authentication entry</summary>
	[Serializable]
	[DataContract]
	[CPDataContract(2)]
	public class FeederAuthentication : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederAuthentication>, IIsActive, IKey, IRandomize, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted, IMonitorFooter
	{
		#region constants

		/// <summary>The current version</summary>
		public const byte CurrentVersionValue = 3;
		/// <summary>
		/// Every randomize key is prefixed with the class name, so this type's parameters stay
		/// distinct in a dictionary shared with other types (for example ClassName + ".Id").
		/// </summary>
		public const string ClassName = "FeederAuthentication";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeAuthenticationAliasKey = ClassName + ".AuthenticationAlias";
		public const string RandomizeAuthenticationKeyKey = ClassName + ".AuthenticationKey";
		public const string RandomizeAuthenticationPasswordKey = ClassName + ".AuthenticationPassword";
		public const string RandomizeAuthenticationTypeIdKey = ClassName + ".AuthenticationTypeId";
		public const string RandomizeAuthenticationUsernameKey = ClassName + ".AuthenticationUsername";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
		public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
		public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeIsActiveKey = ClassName + ".IsActive";

	    /// <summary>Json Keys</summary>
        private const string JsonKeyId = "Id"; 
	    /// <summary>
	    /// These short keys are the field names in the string-keyed JSON form. IsActive uses "A0"
	    /// because "A" already belongs to the alias. Keys must stay unique and unchanged, or stored
	    /// data reads into the wrong fields.
	    /// </summary>
	    private const string JsonKeyAuthenticationAlias = "A";
	    private const string JsonKeyAuthenticationUserName = "U";
	    private const string JsonKeyAuthenticationPassword = "P";
	    private const string JsonKeyAuthenticationKeyKey = "K";
	    private const string JsonKeyAuthenticationTypeIdKey = "T";
	    private const string JsonKeyChangeDateKey = "CD";
        private const string JsonKeyDivisionIdKey = "DI";
		private const string JsonKeyIsActive = "A0";
		private const string JsonKeyObjectIdKey = "OI";
		private const string JsonKeyObjectTypeIdKey = "OT";
		
		/// <summary>Byte Keys</summary>
        private const byte ByteKeyId = 1;
        /// <summary>
        /// The byte keys 1 to 11 identify fields in the byte-keyed dictionary form. Like the JSON
        /// keys, they must stay unique and stable for stored data to read back.
        /// </summary>
        private const byte ByteKeyAuthenticationAlias = 2;
        private const byte ByteKeyAuthenticationUserName = 3;
        private const byte ByteKeyAuthenticationPassword = 4;
        private const byte ByteKeyAuthenticationKeyKey = 5;
	    private const byte ByteKeyAuthenticationTypeIdKey = 6;
        private const byte ByteKeyChangeDate = 7;
	    private const byte ByteKeyDivisionId = 8;
        private const byte ByteKeyIsActive = 9;
        private const byte ByteKeyObjectId = 10;
	    private const byte ByteKeyObjectTypeId = 11;

		/// <summary>
		/// Without an override in the parameters, the randomized version is the current version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeAuthenticationAlias = new EnglishStringRandomizeParameter(RandomizeAuthenticationAliasKey, 1, 10);
		private static readonly RandomizeParameter RandomizeAuthenticationPassword = new EnglishStringRandomizeParameter(RandomizeAuthenticationPasswordKey, RandomizeStringCase.Mixed, 8, 24);
		/// <summary>
		/// The random type id lies between 0 and the Token member's value, so
		/// SetUsernameAndPassword can receive either a username or none.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAuthenticationTypeId = new RandomizeParameter(RandomizeAuthenticationTypeIdKey, 0, (long)AvailableAuthenticationType.Token);
		private static readonly RandomizeParameter RandomizeAuthenticationUsername = new EnglishStringRandomizeParameter(RandomizeAuthenticationUsernameKey, RandomizeStringCase.Mixed, 8, 24);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 1000);
        /// <summary>
        /// The object type is drawn from these four values, which are the same four that
        /// GetMonitorContentPivoted links to a job.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, new long[] { (long)AvailableObjectType.Division, (long)AvailableObjectType.Product, (long)AvailableObjectType.TestFolder, (long)AvailableObjectType.Test });
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 100);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);

		/// <summary>
		/// A single static instance serves all records. Each call supplies the record's own
		/// _authenticationKey, or receives a new key from Encrypt.
		/// </summary>
		private static readonly EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptUtility.Choice.Rijndael128, false);

		#endregion constants

		#region members

		private string _authenticationAlias;
		/// <summary>
		/// Holds ciphertext, not plain text. AuthenticationUsernameInternal decrypts it with
		/// _authenticationKey.
		/// </summary>
		private byte[] _authenticationUsername;
		private byte[] _authenticationPassword;
		/// <summary>
		/// Written by the Encrypt call in SetUsernameAndPassword and used by Decrypt for both
		/// username and password. Replacing it alone leaves existing ciphertext undecryptable.
		/// </summary>
		private byte[] _authenticationKey;
		private int _id;
		/// <summary>
		/// Returned by AuthenticationPasswordInternal only when _authenticationPassword is null. It
		/// is not serialized and not compared in Equals.
		/// </summary>
		private string _authenticationPasswordOverride;
		private string _authenticationUsernameOverride;

		#endregion members

		#region properties

		/// <summary>Name for this entry (to reference in config)</summary>
		[CPMember(2, Max = 128)]
		[DataMember]
		public string AuthenticationAlias
		{
			get { return _authenticationAlias; }
			// Values pass through ConfigParameter.SetMember with a limit of 128 and the Trim
			// option. The copy constructor and the Read methods assign the field directly and skip
			// this step.
			set { ConfigParameter.SetMember(ref _authenticationAlias, value, 128, RandomizeAuthenticationAliasKey, ConfigParameter.SetMemberOptions.Trim); }
		}

		/// <summary>
		/// The key is not validated when it is set. It must be the key that produced the username
		/// and password bytes for decryption to succeed.
		/// </summary>
		[CPMember(5, Max = 64)]
		[DataMember]
		public byte[] AuthenticationKey
		{
			get { return _authenticationKey; }
			set { ConfigParameter.SetMember(ref _authenticationKey, value, 64, RandomizeAuthenticationKeyKey); }
		}
        
		/// <summary>
		/// Encrypted password bytes, limited to 2064 through SetMember.
		/// </summary>
		[CPMember(4, Max = 2064)]
		[DataMember]
		public byte[] AuthenticationPassword
		{
			get { return _authenticationPassword; }
			set { ConfigParameter.SetMember(ref _authenticationPassword, value, 2064, RandomizeAuthenticationPasswordKey); }
		}

		/// <summary>Internal use only, to get password</summary>
        [SuppressMessage("ReSharper", "MergeConditionalExpression")]
        public string AuthenticationPasswordInternal { get { return _authenticationPassword == null ? _authenticationPasswordOverride : Decrypt(_authenticationPassword); } }

		/// <summary>Internal use, for override from HttpRepository deserialization</summary>
		[IgnoreDataMember]
		public string AuthenticationPasswordOverride { get { return _authenticationPasswordOverride; } set { _authenticationPasswordOverride = value; } }

		/// <summary>Type of Authentication (Basic, Token, etc)</summary>
		[CPMember(6, Min = 0, Max = 1)]
		[DataMember]
		public byte AuthenticationTypeId { get; set; }

		/// <summary>
		/// Encrypted username bytes, limited to 2064 through SetMember. The field is null for
		/// records created without a username.
		/// </summary>
		[CPMember(3, Max = 2064)]
		[DataMember]
		public byte[] AuthenticationUsername
		{
			get { return _authenticationUsername; }
			set { ConfigParameter.SetMember(ref _authenticationUsername, value, 2064, RandomizeAuthenticationUsernameKey); }
		}

		/// <summary>Internal use only, to get username</summary>
	    [SuppressMessage("ReSharper", "MergeConditionalExpression")]
		public string AuthenticationUsernameInternal { get { return _authenticationUsername == null ? _authenticationUsernameOverride : Decrypt(_authenticationUsername); } }

		/// <summary>Internal use, for override from HttpRepository deserialization</summary>
		[IgnoreDataMember]
		public string AuthenticationUsernameOverride { get { return _authenticationUsernameOverride; } set { _authenticationUsernameOverride = value; } }

		/// <summary>ChangeDate</summary>
		[CPMember(7)]
		[DataMember]
		public DateTime ChangeDate { get; set; }

		/// <summary>Division this authentication is associated with</summary>
		[CPMember(8)]
		[DataMember]
		public int DivisionId { get; set; }

		/// <summary>ID</summary>
		[CPMember(1, IsRequired = true, Min = 1)]
		[DataMember]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>Whether this entry is enabled</summary>
		[CPMember(9)]
		[DataMember]
		public bool IsActive { get; set; }

		/// <summary>Determine if the authentication type is token based</summary>
		public bool IsToken { get { return AuthenticationTypeId == (byte)AvailableAuthenticationType.Token; } }

		/// <summary>
		/// How ObjectId is read depends on ObjectTypeId: it is a division, product, test folder or
		/// test id, as the pivoted monitor row shows.
		/// </summary>
		[CPMember(10)]
		[DataMember]
		public long ObjectId { get; set; }

		#region overrides

		/// <summary>The current version</summary>
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		/// <summary>
		/// Eleven matches the number of entries written by each dictionary Write method.
		/// </summary>
		public override int DictionaryCapacity { get { return 11; } }

		#endregion overrides

		/// <summary>
		/// Returns the id boxed as an object, so records are keyed by Id. A record built with id 0
		/// shares key 0 with every other unsaved record.
		/// </summary>
		public object Key { get { return _id; } }

		/// <summary>
		/// Defaults to Division. Version 1 binary Read and Randomize restore the same default,
		/// because older data carries no object type.
		/// </summary>
		[CPMember(11)]
		[DataMember]
		public byte ObjectTypeId { get; set; } = (byte) AvailableObjectType.Division;

		#endregion properties

		#region constructors

		/// <summary>Default constructor</summary>
		public FeederAuthentication() { }

		/// <summary>
		/// Sets only the id. Every other field keeps its default value, including a null key and
		/// null credentials.
		/// </summary>
		public FeederAuthentication(int id)
		{
			_id = id;
		}

		/// <summary>Constructor that generates the username and password given</summary>
		/// <param name="alias">Alias used to reference this record (used by bp)</param>
		/// <param name="username">Username that will be authenticated with</param>
		/// <param name="password">Password that will be used during this authentication</param>
		/// <param name="isActive">Whether this is active</param>
		/// <param name="authType">Type of authentication</param>
		/// <exception cref="ArgumentException">Password cannot be null</exception>
		public FeederAuthentication(string alias, string username, string password, bool isActive = true, AvailableAuthenticationType authType = AvailableAuthenticationType.Basic)
		{
			IsActive = isActive;
			_id = 0; //DO NOT ASSIGN A VALID ID - dbid's begin at 1
			AuthenticationAlias = alias;
			AuthenticationTypeId = (byte)authType;
			// Throws ArgumentException when both username and password are null. Otherwise it sets
			// the encrypted bytes and a freshly generated key.
			SetUsernameAndPassword(username, password);
		}

		/// <summary>Data object constructor</summary>
		/// <param name="data">Input data object</param>
		public FeederAuthentication(Authentication data)
		{
			// Copies the stored ciphertext and key unchanged, without re-encrypting, so decryption
			// keeps working with the entity's key.
			_id = data.Id;
			AuthenticationAlias = data.AuthenticationAlias;
			AuthenticationTypeId = data.AuthenticationTypeId;
			_authenticationUsername = data.AuthenticationUsername;
			_authenticationPassword = data.AuthenticationPassword;
			_authenticationKey = data.AuthenticationKey;
			ChangeDate = data.ChangeDate;
			// Only the Active status maps to true. Every other status value produces an inactive
			// record.
			IsActive = (data.StatusTypeId == (byte)AvailableStatusType.Active);
			DivisionId = data.DivisionId;

			ObjectId = data.ObjectId;
			ObjectTypeId = data.ObjectTypeId;
		}

		/// <summary>Copy constructor</summary>
		/// <param name="copyFrom">Copy from this instance</param>
		public FeederAuthentication(FeederAuthentication copyFrom)
		{
			// Byte arrays go through ObjectUtility.Clone. Strings and value fields are assigned
			// directly.
			_id = copyFrom._id;
			// Assigns the field directly, so the alias setter's trim and length handling is not
			// applied.
			_authenticationAlias = copyFrom._authenticationAlias;
			AuthenticationTypeId = copyFrom.AuthenticationTypeId;
			ObjectUtility.Clone(copyFrom._authenticationUsername, out _authenticationUsername);
			ObjectUtility.Clone(copyFrom._authenticationPassword, out _authenticationPassword);
			ObjectUtility.Clone(copyFrom._authenticationKey, out _authenticationKey);
			_authenticationPasswordOverride = copyFrom._authenticationPasswordOverride;
			_authenticationUsernameOverride = copyFrom._authenticationUsernameOverride;
			ChangeDate = copyFrom.ChangeDate;
			DivisionId = copyFrom.DivisionId;
			IsActive = copyFrom.IsActive;

			ObjectId = copyFrom.ObjectId;
			ObjectTypeId = copyFrom.ObjectTypeId;
		}

		#endregion constructors

		/// <summary>
		/// Passes the class's current version and version key to the shared utility, which builds
		/// the parameters for the requested version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters = null)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>Determines if the current object is valid</summary>
		public bool IsDataValid()
		{
			// 1) alias cannot be null/empty
			// 2) id is required (to bind it to division | application, etc)
			return (_id > 0 && !string.IsNullOrEmpty(_authenticationAlias));
		}

		/// <summary>
		/// Delegates to the copy constructor, so Clone copies exactly the fields that constructor
		/// copies.
		/// </summary>
		public object Clone()
		{
			return new FeederAuthentication(this);
		}
        
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// The plain string-keyed Write calls the overload below with hiding off, so the
			// encrypted bytes are included.
			Write(writer, false);
		}

		public void Write(IDictionary<string, JsonObject> writer, bool hideAuthentications)
		{
			var sw = new JsonSerializationBuilder(writer);
			sw.AddEntry(JsonKeyId, _id)
			  .AddEntry(JsonKeyIsActive, IsActive)
			  .AddEntry(JsonKeyAuthenticationTypeIdKey, AuthenticationTypeId)
			  .AddEntry(JsonKeyAuthenticationAlias, _authenticationAlias)
			  .AddEntry(JsonKeyChangeDateKey, ChangeDate)
			  .AddEntry(JsonKeyDivisionIdKey, DivisionId)
			  .AddEntry(JsonKeyObjectIdKey, ObjectId)
			  .AddEntry(JsonKeyObjectTypeIdKey, ObjectTypeId);
			// When hiding, "****" replaces each secret, but only for arrays that are non-null and
			// non-empty. Null or empty arrays leave their key out. For example, a null username
			// writes no "U" entry.
			if (hideAuthentications)
			{
				if (_authenticationUsername?.Length > 0)
				{
					sw.AddEntry(JsonKeyAuthenticationUserName, "****");
				}

				if (_authenticationPassword?.Length > 0)
				{
					sw.AddEntry(JsonKeyAuthenticationPassword, "****");
				}

				if (_authenticationKey?.Length > 0)
				{
					sw.AddEntry(JsonKeyAuthenticationKeyKey, "****");
				}
			}
			else
			{
				sw.AddEntry(JsonKeyAuthenticationUserName, _authenticationUsername)
				  .AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword)
				  .AddEntry(JsonKeyAuthenticationKeyKey, _authenticationKey);
			}
		}

		/// <summary>
		/// Reads into fields directly, bypassing the setters. Override strings are not part of this
		/// form and keep their current values.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var rw = new JsonDeserializer(reader);
			_id = rw.GetInt(JsonKeyId);
			IsActive = rw.GetBool(JsonKeyIsActive);
			AuthenticationTypeId = rw.GetByte(JsonKeyAuthenticationTypeIdKey);
			_authenticationAlias = rw.GetString(JsonKeyAuthenticationAlias);
			_authenticationUsername = rw.GetBinary(JsonKeyAuthenticationUserName);
			_authenticationPassword = rw.GetBinary(JsonKeyAuthenticationPassword);
			_authenticationKey = rw.GetBinary(JsonKeyAuthenticationKeyKey);
			ChangeDate = rw.GetDateTime(JsonKeyChangeDateKey);
			DivisionId = rw.GetInt(JsonKeyDivisionIdKey);
			ObjectId = rw.GetLong(JsonKeyObjectIdKey);
			ObjectTypeId = rw.GetByte(JsonKeyObjectTypeIdKey);
        }

        /// <acutalFile>See <see cref="IJsonWriterDictionary.Write(IDictionary{string,JsonObject})"/></acutalFile>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
	        // The byte-keyed form has no hiding option and always writes the username, password
	        // and key bytes.
	        var sw = new JsonSerializationByteBuilder(writer);
	        sw.AddEntry(ByteKeyId, _id)
	          .AddEntry(ByteKeyIsActive, IsActive)
	          .AddEntry(ByteKeyAuthenticationTypeIdKey, AuthenticationTypeId)
	          .AddEntry(ByteKeyAuthenticationAlias, _authenticationAlias)
	          .AddEntry(ByteKeyAuthenticationUserName, _authenticationUsername)
	          .AddEntry(ByteKeyAuthenticationPassword, _authenticationPassword)
	          .AddEntry(ByteKeyAuthenticationKeyKey, _authenticationKey)
	          .AddEntry(ByteKeyChangeDate, ChangeDate)
	          .AddEntry(ByteKeyDivisionId, DivisionId)
	          .AddEntry(ByteKeyObjectId, ObjectId)
	          .AddEntry(ByteKeyObjectTypeId, ObjectTypeId);
        }

        /// <acutalFile>See <see cref="IJsonReaderDictionary.Read(IDictionary{byte,JsonObject})"/></acutalFile>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
	        var rw = new JsonByteDeserializer(reader);
	        _id = rw.GetInt(ByteKeyId);
	        IsActive = rw.GetBool(ByteKeyIsActive);
	        AuthenticationTypeId = rw.GetByte(ByteKeyAuthenticationTypeIdKey);
	        _authenticationAlias = rw.GetString(ByteKeyAuthenticationAlias);
	        _authenticationUsername = rw.GetBinary(ByteKeyAuthenticationUserName);
	        _authenticationPassword = rw.GetBinary(ByteKeyAuthenticationPassword);
	        _authenticationKey = rw.GetBinary(ByteKeyAuthenticationKeyKey);
	        ChangeDate = rw.GetDateTime(ByteKeyChangeDate);
	        DivisionId = rw.GetInt(ByteKeyDivisionId);
	        ObjectId = rw.GetLong(ByteKeyObjectId);
	        ObjectTypeId = rw.GetByte(ByteKeyObjectTypeId);
        }

		/// <summary>Serialize the current object instance to binary reader/writer</summary>
		/// <param name="writer">Input BinaryWriter instance</param>
		public override void Write(BinaryWriter writer)
		{
			// The base data, which includes Version, is written first. Read follows the same
			// order, so changing it on one side desyncs the stream.
			base.Write(writer);
			var version = Version;
			// Version 1 stores only the id, the alias, the three byte arrays and an end-of-record
			// marker. Fields added later exist only in the BSON branch.
			if (version > 1)
			{
				// Versions above 1 hand the whole object to JsonObject's BSON writer instead of
				// the fixed layout.
				JsonObject.WriteBson(this, writer, true, 4);
			}
			else
			{
				writer.Write(_id);
				BinaryFileUtility.WriteVarString1(writer, _authenticationAlias);
				BinaryFileUtility.WriteVarBinary1(writer, _authenticationUsername);
				BinaryFileUtility.WriteVarBinary1(writer, _authenticationPassword);
				BinaryFileUtility.WriteVarBinary1(writer, _authenticationKey);
				BinaryFileUtility.WriteEndOfRecord(writer);
			}
		}

		/// <summary>Deserialize the current object instance from binary reader/writer</summary>
		/// <param name="reader">Input BinaryReader instance</param>
		public override void Read(BinaryReader reader)
		{
			// base.Read sets Version, and the branch below depends on it, so this call must come
			// first.
			base.Read(reader);
			var version = Version;

			if (version > 1)
			{
				JsonObject.ReadBson(this, reader, true);
			}
			else
			{
				// Version 1 data lacks these fields, so fixed defaults are assigned first: active,
				// Basic, a MinValue change date, division 0, object 0 and type Division.
				IsActive = true;
				AuthenticationTypeId = (byte)AvailableAuthenticationType.Basic;
				ChangeDate = DateTime.MinValue;
				DivisionId = 0;

				ObjectId = 0;
				ObjectTypeId = (byte) AvailableObjectType.Division;

				// The reads mirror the version 1 Write order: id, alias, username, password, key,
				// then the end marker.
				_id = reader.ReadInt32();
				BinaryFileUtility.ReadVarString1(reader, ref _authenticationAlias);
				BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationUsername, true);
				BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPassword, true);
				BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationKey, true);
				BinaryFileUtility.ReadEndOfRecord(reader);
			}
		}

		/// <summary>
		/// Each secret shows "****" whenever its array is non-null, even if empty. This differs
		/// from the hidden JSON form, which checks Length.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			writer.TableKeyValueRecord("Version", Version)
				  .TableKeyValueRecord("ID", _id)
				  .TableKeyValueRecord("Is-Active?", IsActive);
			// The Division-ID row appears only for a positive DivisionId, and it links to the
			// division job's monitor page.
			if (0 < DivisionId)
			{
				writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, DivisionId));
			}
			writer.TableKeyValueRecord("Authentication-Type", (AvailableAuthenticationType)AuthenticationTypeId)
				  .TableKeyValueRecord("Authentication-Alias", _authenticationAlias)
				  .TableKeyValueRecord("Authentication-Username", (null != _authenticationUsername) ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				  .TableKeyValueRecord("Authentication-Password", (null != _authenticationPassword) ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				  .TableKeyValueRecord("Authentication-Key", (null != _authenticationKey) ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				  .TableKeyValueRecord("Change-Date", DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.Standard));
			return writer.ToString();
		}

		/// <summary>
		/// Opens the table and writes eleven header cells. GetMonitorContentPivoted emits its cells
		/// in the same order, so the two must change together.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			writer.Table().Tr()
				  .Th("ID")
				  .Th("Is-Active?")
				  .Th("Division-ID")
                  .Th("Object-Type")
				  .Th("Object-ID")
				  .Th("Authentication<br/>Type")
				  .Th("Alias")
				  .Th("Username")
				  .Th("Password")
				  .Th("Key")
				  .Th("Change-Date (UTC)")
				  .TrEnd();
			return writer.ToString();
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			// The division cell links only for a positive DivisionId, and shows a non-breaking
			// space otherwise.
			writer.Tr().Td(_id).Td(IsActive)
				.Td(DivisionId > 0 ? MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, DivisionId) : MonitorQuerySingleton.NonBreakingSpace)
				.Td((AvailableObjectType)ObjectTypeId);

			// Chooses which job's monitor page ObjectId links to. For example, type Product with
			// ObjectId 5 produces an anchor from FeederProductJob for id 5.
			var objType = (AvailableObjectType) ObjectTypeId;
			switch (objType)
			{
				case AvailableObjectType.Division:
					writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, ObjectId));
					break;

				case AvailableObjectType.Product:
					writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, ObjectId));
					break;

				case AvailableObjectType.TestFolder:
					writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, ObjectId));
					break;

				case AvailableObjectType.Test:
					writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, ObjectId));
					break;

				default:
					break;
			}

			// Secrets are masked with "****" when non-null, the same as in GetMonitorContent.
			writer.Td((AvailableAuthenticationType)AuthenticationTypeId)
				.Td(_authenticationAlias)
				.Td(_authenticationUsername != null ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				.Td(_authenticationPassword != null ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				.Td(_authenticationKey != null ? "****" : MonitorQuerySingleton.NonBreakingSpace)
				.Td(DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.Standard))
				.TrEnd();
			return writer.ToString();
		}

		/// <summary>
		/// Compares the base data and then every serialized field. Byte arrays are compared through
		/// ObjectUtility.Equals. The override strings are not compared.
		/// </summary>
		public bool Equals(FeederAuthentication other)
		{
			return base.Equals(other) &&
				_id == other._id
				&& IsActive.Equals(other.IsActive)
				&& DivisionId.Equals(other.DivisionId)
				&& AuthenticationTypeId.Equals(other.AuthenticationTypeId)
				&& string.Equals(_authenticationAlias, other._authenticationAlias)
				&& ObjectUtility.Equals(_authenticationUsername, other._authenticationUsername)
				&& ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword)
				&& ObjectUtility.Equals(_authenticationKey, other._authenticationKey)
				&& ChangeDate.Equals(other.ChangeDate)
				&& ObjectId.Equals(other.ObjectId)
				&& ObjectTypeId.Equals(other.ObjectTypeId);
		}

		/// <summary>Randomize a version instance using supplied parameters</summary>
		/// <param name="parameters">Dictionary of named parameters used in randomization</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The version is drawn first, because it decides below which fields get random values.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			var version = Version;
			// These defaults are the values version 1 Read assigns. Only versions above 2 replace
			// them with random values.
			AuthenticationTypeId = (byte)AvailableAuthenticationType.Basic;
			IsActive = true;
			ChangeDate = DateTime.MinValue;
			DivisionId = 0;
			ObjectId = 0;
			ObjectTypeId = (byte)AvailableObjectType.Division;
			if (version > 2)
			{
				AuthenticationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationTypeId);
				IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
				ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
				DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
				ObjectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
				ObjectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
			}

			// Only the Basic type gets a username. For any other type, username is null, so
			// SetUsernameAndPassword encrypts just the password under a new key and clears the
			// username bytes.
			var isBasic = AuthenticationTypeId == (byte) AvailableAuthenticationType.Basic;
			var username = isBasic ? RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUsername) : null;
			var password = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);
			// The id is drawn from 1 to 1000 and the alias from 1 to 10 characters. The alias goes
			// through its setter.
			_id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			AuthenticationAlias = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationAlias);
			// Called last, so the key and ciphertext match the username and password just drawn.
			SetUsernameAndPassword(username, password);
		}

		//////// private methods ////////

		/// <summary>Attempts to decrypt the specified byte array encrypted data</summary>
		/// <param name="bytes">Input byte array to be decrypted</param>
		/// <returns>String of the decrypted data</returns>
        [SuppressMessage("ReSharper", "ConvertIfStatementToNullCoalescingExpression")]
        private string Decrypt(byte[] bytes)
		{
			// Returns null when the bytes or the key are null, or when decryption throws. Callers
			// of the Internal properties therefore get null instead of an exception.
			string retVal = null;
			if (bytes != null && _authenticationKey != null)
			{
				try { retVal = EncryptSymmetricRinjdael.DecryptString(bytes, _authenticationKey); }
				catch (Exception) { }
			}
			return retVal;
		}

		//////// public methods ////////

		/// <summary>Sets the username and password as encrypted data members, which are used</summary>
		/// <param name="username">To set the encrypted bytes to, may be null</param>
		/// <param name="password">To set the encrypted bytes to, cannot be null</param>
		/// <exception cref="ArgumentException">Password cannot be null</exception>
		public void SetUsernameAndPassword(string username, string password)
		{
			// Only the case where both are null throws. A null username or a null password alone
			// is accepted.
			if (username == null && password == null) { throw new ArgumentException("Both username and password cannot be null."); }
			if (username != null)
			{
				// Encrypt creates a new key and stores it in _authenticationKey. The password is
				// then encrypted with that same key, so one key decrypts both.
				_authenticationUsername = EncryptSymmetricRinjdael.Encrypt(username, out _authenticationKey);
				if (password != null)
				{
					_authenticationPassword = EncryptSymmetricRinjdael.EncryptWithExistingKey(password, _authenticationKey);
				}
				else
				{
					// Without a password, any earlier password bytes are cleared, because they
					// were encrypted under the replaced key.
					_authenticationPassword = null;
				}
			}
			else
			{
				_authenticationUsername = null;
				// Without a username, the password's encryption generates the key, and the
				// username bytes are cleared.
				_authenticationPassword = EncryptSymmetricRinjdael.Encrypt(password, out _authenticationKey);
			}
		}

		#region conversion

		/// <summary>Pair structure to hold an object id (application | division | test folder | test) and a authentication id</summary>
		public class ObjectAuthenticationPair
		{
			/// <summary>
			/// Pairs an authentication Id with the id of the object it belongs to. ObjectId is a
			/// long to match the ObjectId property.
			/// </summary>
			public int AuthenticationId { get; set; }
			public long ObjectId { get; set; }
		}

		#endregion conversion
	}
}
