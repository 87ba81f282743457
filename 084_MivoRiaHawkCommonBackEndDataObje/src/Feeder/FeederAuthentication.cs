/*
 * Holds one authentication record tied to a root object, with its username and password stored
 * encrypted under a per-record symmetric key. It converts that record to and from a database row,
 * JSON dictionaries keyed by strings or bytes, a binary stream, random test data and HTML monitor
 * tables. SetUsernameAndPassword encrypts the credentials and creates the key, and the Internal
 * properties decrypt them again, falling back to plain override strings when no encrypted bytes
 * exist. Binary Read and Write let the base class handle the version first, then use BSON for
 * versions above 1 or a short fixed layout for version 1. Randomize picks a version first, and
 * that version decides which fields receive random values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Math;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Data;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Runtime.Serialization;

#nullable disable
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// This is the abstract Authentication (typically a Cookie) for a root Object. This can be a Division, Host (possibly),
  /// ProductLine, Enterprise or, <i>most commonly</i>, a Product in the Feeder Schema. It is the basis for
  /// <b>IMPLICIT authentication</b> in World Subscriptions.
  /// </summary>
  [Serializable]
  [CPDataContract(2)]
  [DataContract]
  public class FeederAuthentication : BaseVersionedData, ICloneable, 
    IDataValidator,
    IEquatable<FeederAuthentication>,
    IIsActive,
    IKey,
    IRandomize,
    IBinaryReaderWriter,
    IBinaryReader,
    IBinaryWriter,
    IJsonReaderWriterDictionary,
    IJsonReaderDictionary,
    IJsonWriterDictionary,
    IJsonReaderWriterByteDictionary,
    IJsonReaderByteDictionary,
    IJsonWriterByteDictionary,
    IMonitorHeaderContentFooterPivoted,
    IMonitorHeaderPivoted,
    IMonitorHeader,
    IMonitorContentPivoted,
    IMonitorContent,
    IMonitorFooter
  {
    #region Inner Classes

    /// <summary>
    /// Plain holder pairing an integer authentication identifier with the long identifier of the
    /// object it belongs to; it has no behaviour of its own.
    /// </summary>
    public class ObjectAuthenticationPair
    {
      #region Public Properties

      /// <summary>
      /// Gets or sets the AuthenticationId.
      /// </summary>
      public int AuthenticationId { get; set; }

      /// <summary>
      ///  Gets or sets the ObjectId.
      /// </summary>
      public long ObjectId { get; set; }

      #endregion
    }

    #endregion

    #region Public Fields

    /// <summary>
    /// Version this class writes. GetVersionParameters passes it as the current version, and
    /// RandomizeVersion uses it as its parameter value. Binary serialization switches to BSON above
    /// version 1, and Randomize fills the extended fields only above version 2.
    /// </summary>
    public const byte CurrentVersionValue = 3;

    public const string ClassName = "FeederAuthentication";

    /// <summary>
    /// Each key matches the name given to one static RandomizeParameter below, so a caller can put
    /// an entry under that key in the dictionary passed to Randomize.
    /// </summary>
    public const string RandomizeVersionKey = "FeederAuthentication.Version";
    public const string RandomizeAuthenticationAliasKey = "FeederAuthentication.AuthenticationAlias";
    public const string RandomizeAuthenticationKeyKey = "FeederAuthentication.AuthenticationKey";
    public const string RandomizeAuthenticationPasswordKey = "FeederAuthentication.AuthenticationPassword";
    public const string RandomizeAuthenticationTypeIdKey = "FeederAuthentication.AuthenticationTypeId";
    public const string RandomizeAuthenticationUsernameKey = "FeederAuthentication.AuthenticationUsername";
    public const string RandomizeChangeDateKey = "FeederAuthentication.ChangeDate";
    public const string RandomizeDivisionIdKey = "FeederAuthentication.DivisionId";
    public const string RandomizeObjectIdKey = "FeederAuthentication.ObjectId";
    public const string RandomizeObjectTypeIdKey = "FeederAuthentication.ObjectTypeId";
    public const string RandomizeIdKey = "FeederAuthentication.Id";
    public const string RandomizeIsActiveKey = "FeederAuthentication.IsActive";

    #endregion

    #region Private Fields

    /// <summary>
    /// Stored as plain text, unlike the three credential arrays that follow.
    /// </summary>
    private string _authenticationAlias;
    /// <summary>
    /// Username ciphertext, produced by SetUsernameAndPassword and readable only together with
    /// _authenticationKey.
    /// </summary>
    private byte[] _authenticationUsername;
    private byte[] _authenticationPassword;
    /// <summary>
    /// Symmetric key created by EncryptUtility.Encrypt in SetUsernameAndPassword; Decrypt returns
    /// null whenever it is missing.
    /// </summary>
    private byte[] _authenticationKey;
    private int _id;
    /// <summary>
    /// Plain-text fallbacks returned by the Internal properties only when the matching encrypted
    /// array is null. No serializer in this class writes them, but the copy constructor carries
    /// them over.
    /// </summary>
    private string _authenticationPasswordOverride;
    private string _authenticationUsernameOverride;

    #endregion

    #region Json Keys

    /// <summary>
    /// Short JSON property names; "A" is the alias and "A0" is IsActive. Renaming any of them stops
    /// previously written dictionaries from being read back into that field.
    /// </summary>
    private const string JsonKeyId = "Id";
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

    #endregion

    #region Byte Keys

    /// <summary>
    /// Byte-dictionary counterparts of the JSON keys, numbered 1 to 11 like the CPMember ordinals
    /// on the properties; changing a value breaks reading of existing data.
    /// </summary>
    private const byte ByteKeyId = 1;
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

    #endregion

    #region Private Randmoize Parameters

    /// <summary>
    /// Fixed at CurrentVersionValue, so Randomize produces the current version unless the caller
    /// supplies another value under RandomizeVersionKey.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion
      = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    private static readonly RandomizeParameter RandomizeAuthenticationAlias
      = new EnglishStringRandomizeParameter(RandomizeAuthenticationAliasKey, 1, 10);

    private static readonly RandomizeParameter RandomizeAuthenticationPassword
      = new EnglishStringRandomizeParameter(RandomizeAuthenticationPasswordKey, RandomizeStringCase.Both, 8, 24);

    /// <summary>
    /// Range 0 to 1 matches the Min and Max on AuthenticationTypeId. Randomize creates a username
    /// only when the chosen type is 0.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAuthenticationTypeId
      = new RandomizeParameter(RandomizeAuthenticationTypeIdKey, 0L, 1L);

    private static readonly RandomizeParameter RandomizeAuthenticationUsername
      = new EnglishStringRandomizeParameter(RandomizeAuthenticationUsernameKey, RandomizeStringCase.Both, 8, 24);

    private static readonly RandomizeParameter RandomizeChangeDate
      = new RandomizeParameter(RandomizeChangeDateKey, 1L, 100L);

    private static readonly RandomizeParameter RandomizeDivisionId
      = new RandomizeParameter(RandomizeDivisionIdKey, 1L, 1000L);

    /// <summary>
    /// Limited to the four object types that GetMonitorContentPivoted can turn into a link.
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectTypeId
      = new RandomizeParameter(RandomizeObjectTypeIdKey, (long)AvailableObjectType.Division, (long)AvailableObjectType.Product, (long)AvailableObjectType.TestFolder, (long)AvailableObjectType.Test);

    private static readonly RandomizeParameter RandomizeObjectId
      = new RandomizeParameter(RandomizeObjectIdKey, 1L, 100L);

    private static readonly RandomizeParameter RandomizeId
      = new RandomizeParameter(RandomizeIdKey, 1L, 1000L);

    private static readonly RandomizeParameter RandomizeIsActive
      = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);

    #endregion

    #region Private Helpers

    /// <summary>
    /// Single static EncryptUtility shared by every instance, both for encrypting in
    /// SetUsernameAndPassword and for decrypting in Decrypt.
    /// </summary>
    private static readonly EncryptUtility EncryptSymmetricRinjdael
      = new EncryptUtility(EncryptUtility.Choice.RinjdaelManaged, false);

    #endregion Private Helpers

    #region Public Properties


    /// <summary>
    /// The authentication alias, typically for SAML or a similar scheme. The alias must be
    /// unique based on the List Price Address (and all its hierarchical parents, as restricted)
    /// and the Authentication Type.
    /// </summary>
    [CPMember((byte)2, Max = (long)128)]
    [DataMember]
    public string AuthenticationAlias
    {
      get => this._authenticationAlias;
      // The setter passes the value through ConfigParameter.SetMember with a limit of 128 and the
      // MinimumLength option. The Read methods and the copy constructor assign the field directly
      // and so skip this step.
      set => ConfigParameter.SetMember<string>(ref this._authenticationAlias, value, 128, "FeederAuthentication.AuthenticationAlias", ConfigParameter.SetMemberOptions.MinimumLength);
    }

    /// <summary>
    /// When encryption is used, this is the symmetric encryption key. The encryption key can
    /// be shared between multiple bits of encrypted data, indicated in multi-password dictionaries
    /// with subscripts <tt>1</tt>, <tt>2</tt>, etc.
    /// </summary>
    [CPMember((byte)5, Max = (long)64)]
    [DataMember]
    public byte[] AuthenticationKey
    {
      get => this._authenticationKey;
      // Limit of 64 applies only to this setter; SetUsernameAndPassword fills the field through an
      // out parameter and bypasses it.
      set => ConfigParameter.SetMember<byte[]>(ref this._authenticationKey, value, 64, "FeederAuthentication.AuthenticationKey", default(ConfigParameter.SetMemberOptions));
    }

    /// <summary>
    /// Authentication Basic Password.
    /// </summary>
    [CPMember((byte)4, Max = (long)2064)]
    [DataMember]
    public byte[] AuthenticationPassword
    {
      get => this._authenticationPassword;
      set => ConfigParameter.SetMember<byte[]>(ref this._authenticationPassword, value, 2064, "FeederAuthentication.AuthenticationPassword", default(ConfigParameter.SetMemberOptions));
    }

    /// <summary>
    /// Gets the internal Authentication Password. 
    /// </summary>
    public string AuthenticationPasswordInternal
    {
      get
      {
        // The override is used only when the encrypted bytes are null. If bytes exist but the key
        // is missing or decryption throws, Decrypt returns null and the override is not consulted.
        return this._authenticationPassword != null ?
          this.Decrypt(this._authenticationPassword) : this._authenticationPasswordOverride;
      }
    }

    /// <summary>
    /// Gets or sets the Authentication Password Override. This is not serialized when this instance is serialized in
    /// binary as it is too dangerous to figure out if it should or shouldn't be serialized. It is currently used when
    /// creating packets with RESTful APIs.
    /// </summary>
    [IgnoreDataMember]
    public string AuthenticationPasswordOverride
    {
      get => _authenticationPasswordOverride;
      set => _authenticationPasswordOverride = value;
    }

    /// <summary>
    /// Authentication Type for this entry. This is typically an Enumeration, with values indicated at
    /// <see cref="AvailableAuthenticationType" />.
    /// </summary>
    [CPMember((byte)6, Min = 0L, Max = 1UL)]
    [DataMember]
    public byte AuthenticationTypeId { get; set; }

    /// <summary>
    /// Authentication Basic Username. This also can denote a HTTP cookie domain.
    /// </summary>
    [CPMember((byte)3, Max = (long)2064)]
    [DataMember]
    public byte[] AuthenticationUsername
    {
      get => this._authenticationUsername;
      set => ConfigParameter.SetMember<byte[]>(ref this._authenticationUsername, value, 2064, "FeederAuthentication.AuthenticationUsername", default(ConfigParameter.SetMemberOptions));
    }

    /// <summary>
    /// Gets the Authentication Username Internal. 
    /// </summary>
    public string AuthenticationUsernameInternal
    {
      get
      {
        // Same rule as the password: encrypted bytes take priority even when they cannot be
        // decrypted, in which case the result is null.
        return this._authenticationUsername != null ?
          this.Decrypt(this._authenticationUsername) : this._authenticationUsernameOverride;
      }
    }

    /// <summary>
    /// Gets or sets the Authentication Username Override. This is not serialized when this instance is serialized in
    /// binary as it is too dangerous to figure out if it should or shouldn't be serialized. It is currently used when
    /// creating packets with RESTful APIs.
    /// </summary>
    [IgnoreDataMember]
    public string AuthenticationUsernameOverride
    {
      get => _authenticationUsernameOverride;
      set => _authenticationUsernameOverride = value;
    }

    /// <summary>
    /// Changed date (or record update), in UTC time.
    /// </summary>
    [CPMember((byte)7)]
    [DataMember]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Division Identifier (a.k.a., <tt>DivisionId</tt>) for this Base Page Authentication record.
    /// </summary>
    [CPMember((byte)8)]
    [DataMember]
    public int DivisionId { get; set; }

    /// <summary>
    /// The record identifier for this Base Page Authentication record.
    /// </summary>
    [CPMember((byte)1, IsRequired = true, Min = 1L)]
    [DataMember]
    public int Id
    {
      // Also returned, boxed, as Key. IsDataValid requires it to be at least 1, matching the Min
      // on the CPMember attribute.
      get => this._id;
      set => this._id = value;
    }

    /// <summary>
    /// Is the Feeder Authentication Active?
    /// </summary>
    [CPMember((byte)9)]
    [DataMember]
    public bool IsActive { get; set; }
    /// <summary>
    /// Is the <tt>AuthenticationTypeId</tt> equal to <see cref="AvailableAuthenticationType.Token" />.
    /// </summary>

    public bool IsToken => this.AuthenticationTypeId == (byte)1;

    /// <summary>
    /// The record identifier for this <tt>Feeder.Authentication</tt> record.
    /// </summary>
    [CPMember((byte)10)]
    [DataMember]
    public long ObjectId { get; set; }

    /// <summary>
    /// Literal 3 must stay equal to CurrentVersionValue; the constant and this override are kept
    /// separately.
    /// </summary>
    public override byte CurrentVersion => (byte)3;

    /// <summary>
    /// Equals the 11 entries the string and byte dictionary writers can produce when credentials
    /// are not hidden.
    /// </summary>
    public override int DictionaryCapacity => 11;

    /// <summary>
    /// Boxes the current _id on every read, so the key follows later changes to Id.
    /// </summary>
    public object Key => (object)this._id;

    /// <summary>
    /// Default 18 is the same value the legacy binary Read and Randomize reset to. The JSON Read
    /// methods instead use 0 when the key is absent.
    /// </summary>
    [CPMember((byte)11)]
    [DataMember]
    public byte ObjectTypeId { get; set; } = (byte)18;

    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// Leaves Id at 0, so IsDataValid is false until an Id and alias are assigned.
    /// </summary>
    public FeederAuthentication()
    {
    }

    public FeederAuthentication(int id)
    {
      _id = id;
    }

    /// <summary>
    /// Id is set to 0, so the result is not valid until a positive Id is set. The alias goes
    /// through its checking setter. SetUsernameAndPassword creates a new key and throws
    /// ArgumentException if both username and password are null.
    /// </summary>
    public FeederAuthentication(string alias, string username, string password,
      bool isActive = true, AvailableAuthenticationType authType = default)
    {
      IsActive = isActive;
      _id = 0;
      AuthenticationAlias = alias;
      AuthenticationTypeId = (byte) authType;
      SetUsernameAndPassword(username, password);
    }

    /// <summary>
    /// Constructor to build this class from an already deserialized row.
    /// </summary>
    /// <param name="data"></param>
    public FeederAuthentication(Authentication data)
    {
      // The row's encrypted bytes and key are taken as they are without re-encryption, so the
      // Internal properties decrypt them with the row's own key. Only StatusTypeId 0 makes the
      // record active; any other value makes it inactive.
      this._id = data.Id;
      this.AuthenticationAlias = data.AuthenticationAlias;
      this.AuthenticationTypeId = data.AuthenticationTypeId;
      this._authenticationUsername = data.AuthenticationUsername;
      this._authenticationPassword = data.AuthenticationPassword;
      this._authenticationKey = data.AuthenticationKey;
      this.ChangeDate = data.ChangeDate;
      this.IsActive = data.StatusTypeId == 0; // 0 to indicate Active.
      this.DivisionId = data.DivisionId;
      this.ObjectId = data.ObjectId;
      this.ObjectTypeId = data.ObjectTypeId;
    }

    /// <summary>
    /// The byte arrays go through ObjectUtility.Clone, while the alias is assigned to its field and
    /// skips the setter's checks. Unlike the serializers, the override strings are copied as well.
    /// </summary>
    public FeederAuthentication(FeederAuthentication copyFrom)
    {
      this._id = copyFrom._id;

      this._authenticationAlias = copyFrom._authenticationAlias;
      this.AuthenticationTypeId = copyFrom.AuthenticationTypeId;
      ObjectUtility.Clone(copyFrom._authenticationUsername, out this._authenticationUsername);
      ObjectUtility.Clone(copyFrom._authenticationPassword, out this._authenticationPassword);
      ObjectUtility.Clone(copyFrom._authenticationKey, out this._authenticationKey);

      this._authenticationPasswordOverride = copyFrom._authenticationPasswordOverride;
      this._authenticationUsernameOverride = copyFrom._authenticationUsernameOverride;
      this.ChangeDate = copyFrom.ChangeDate;
      this.DivisionId = copyFrom.DivisionId;
      this.IsActive = copyFrom.IsActive;
      this.ObjectId = copyFrom.ObjectId;
      this.ObjectTypeId = copyFrom.ObjectTypeId;
    }

    #endregion Constructors and Destructor

    /// <summary>
    /// Delegates to RandomizeUtility, supplying this class's current version and the key under
    /// which a version choice is stored.
    /// </summary>
    public static System.Collections.Generic.IDictionary<string, RandomizeParameter>
      GetVersionParameters(byte version,
      System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, (string) RandomizeVersionKey);
    }


    #region Public Methods

    /// <summary>
    /// Example: an instance built with the alias constructor has Id 0 and fails this check until a
    /// positive Id is assigned; a null or empty alias fails it too.
    /// </summary>
    public bool IsDataValid()
    {
      return 0 < this._id && !string.IsNullOrEmpty(this._authenticationAlias);
    }

    /// <summary>
    /// Goes through the copy constructor, so the clone carries the override strings and cloned byte
    /// arrays.
    /// </summary>
    public object Clone() => (object) new FeederAuthentication(this);

    /// <summary>
    /// Serialize this instances data to JSON Key-Values.
    /// </summary>
    /// <param name="writer"></param>
    public override void Write(IDictionary<string, JsonObject> writer) => this.Write(writer, false);

    /// <summary>
    /// Serialize this instances data to JSON Key-Values.
    /// </summary>
    /// <param name="writer">JSON Dictionary.</param>
    /// <param name="hideAuthentications">Hide the passwords, replacing them with '****'.</param>
    public void Write(IDictionary<string, JsonObject> writer, bool hideAuthentications)
    {
      // The third argument of each AddEntry is the default value; Read uses the same defaults when
      // a key is absent.
      JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
      builder
        .AddEntry(JsonKeyId, _id, 0)
        .AddEntry(JsonKeyIsActive, IsActive, false)
        .AddEntry(JsonKeyAuthenticationTypeIdKey, AuthenticationTypeId, (byte)0)
        .AddEntry(JsonKeyAuthenticationAlias, _authenticationAlias, (string) null)
        .AddEntry(JsonKeyChangeDateKey, ChangeDate, DateTime.MinValue)
        .AddEntry(JsonKeyDivisionIdKey, DivisionId, 0)
        .AddEntry(JsonKeyObjectIdKey, ObjectId, 0L)
        .AddEntry(JsonKeyObjectTypeIdKey, ObjectTypeId, (byte)0);

      // When hiding, each credential that is present as a non-empty array is written as the string
      // "****" rather than its bytes. Null or empty arrays produce no entry at all.
      if (!hideAuthentications)
      {
        builder
          .AddEntry(JsonKeyAuthenticationUserName, this._authenticationUsername, (byte[]) null)
          .AddEntry(JsonKeyAuthenticationPassword, this._authenticationPassword, (byte[]) null)
          .AddEntry(JsonKeyAuthenticationKeyKey, this._authenticationKey, (byte[]) null);
      }
      else
      {
        // On a null array, ?.Length gives a null int?, and the comparison with 0 is false, so
        // nothing is written.
        if (this._authenticationUsername?.Length > 0)
          builder.AddEntry(JsonKeyAuthenticationUserName, "****", (string) null);
        if (this._authenticationPassword?.Length > 0)
          builder.AddEntry(JsonKeyAuthenticationPassword, "****", (string) null);
        if (this._authenticationKey?.Length > 0)
          builder.AddEntry(JsonKeyAuthenticationKeyKey, "****", (string) null);
      }
    }

    /// <summary>
    /// Read this instance's data from JSON Keys-Values.
    /// </summary>
    /// <param name="reader"></param>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      // Each value falls back to its default when the key is missing. Fields are assigned
      // directly, so the alias limit in its setter is not applied.
      JsonDeserializer deserializer = new JsonDeserializer(reader);
      this._id = deserializer.GetInt(JsonKeyId, 0);
      this.IsActive = deserializer.GetBool(JsonKeyIsActive, false);
      this.AuthenticationTypeId = deserializer.GetByte(JsonKeyAuthenticationTypeIdKey, (byte) 0);
      this._authenticationAlias = deserializer.GetString(JsonKeyAuthenticationAlias, (string) null);
      this._authenticationUsername = deserializer.GetBinary(JsonKeyAuthenticationUserName, (byte[]) null);
      this._authenticationPassword = deserializer.GetBinary(JsonKeyAuthenticationPassword, (byte[]) null);
      this._authenticationKey = deserializer.GetBinary(JsonKeyAuthenticationKeyKey, (byte[]) null);
      this.ChangeDate = deserializer.GetDateTime(JsonKeyChangeDateKey, DateTime.MinValue);
      this.DivisionId = deserializer.GetInt(JsonKeyDivisionIdKey, 0);
      this.ObjectId = deserializer.GetLong(JsonKeyObjectIdKey, 0L);
      this.ObjectTypeId = deserializer.GetByte(JsonKeyObjectTypeIdKey, (byte) 0);
    }

    /// <summary>
    /// Serialize this instance's data to JSON Keys-Values.
    /// </summary>
    /// <param name="writer"></param>
    public void Write(IDictionary<byte, JsonObject> writer)
    {
      // Always writes the encrypted credentials and key; this byte-keyed form has no hiding
      // option.
      new JsonSerializationByteBuilder(writer)
        .AddEntry(ByteKeyId, _id, 0)
        .AddEntry(ByteKeyIsActive, IsActive, false)
        .AddEntry(ByteKeyAuthenticationTypeIdKey, AuthenticationTypeId, (byte)0)
        .AddEntry(ByteKeyAuthenticationAlias, _authenticationAlias, (string) null)
        .AddEntry(ByteKeyAuthenticationUserName, this._authenticationUsername, (byte[]) null)
        .AddEntry(ByteKeyAuthenticationPassword, this._authenticationPassword, (byte[]) null)
        .AddEntry(ByteKeyAuthenticationKeyKey, this._authenticationKey, (byte[]) null)
        .AddEntry(ByteKeyChangeDate, ChangeDate, DateTime.MinValue)
        .AddEntry(ByteKeyDivisionId, DivisionId, 0)
        .AddEntry(ByteKeyObjectId, ObjectId, 0L)
        .AddEntry(ByteKeyObjectTypeId, ObjectTypeId, (byte)0);
    }

    public void Read(IDictionary<byte, JsonObject> reader)
    {
      // Reads the same keys and defaults as the string-keyed Read, in the same order, but keyed by
      // bytes.
      JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
      this._id = deserializer.GetInt(ByteKeyId, 0);
      this.IsActive = deserializer.GetBool(ByteKeyIsActive, false);
      this.AuthenticationTypeId = deserializer.GetByte(ByteKeyAuthenticationTypeIdKey, (byte) 0);
      this._authenticationAlias = deserializer.GetString(ByteKeyAuthenticationAlias, (string) null);
      this._authenticationUsername = deserializer.GetBinary(ByteKeyAuthenticationUserName, (byte[]) null);
      this._authenticationPassword = deserializer.GetBinary(ByteKeyAuthenticationPassword, (byte[]) null);
      this._authenticationKey = deserializer.GetBinary(ByteKeyAuthenticationKeyKey, (byte[]) null);
      this.ChangeDate = deserializer.GetDateTime(ByteKeyChangeDate, DateTime.MinValue);
      this.DivisionId = deserializer.GetInt(ByteKeyDivisionId, 0);
      this.ObjectId = deserializer.GetLong(ByteKeyObjectId, 0L);
      this.ObjectTypeId = deserializer.GetByte(ByteKeyObjectTypeId, (byte) 0);
    }

    public override void Write(BinaryWriter writer)
    {
      // The base class writes its part first, including the Version that the branch below depends
      // on.
      base.Write(writer);

      var version = this.Version;
      // Above version 1 the whole record goes out as BSON through this object's JSON dictionary
      // interface, and the return skips the legacy layout. The literal 4 is passed through
      // unchanged.
      if (version > 1)
      {
        JsonObject.WriteBson((IJsonWriterDictionary) this, writer, true, (byte) 4);
        return;
      }

      // Legacy layout holds only the id, alias and three binary fields, followed by an
      // end-of-record marker. The remaining fields are rebuilt from defaults on read.
      writer.Write(this._id);
      BinaryFileUtility.WriteVarString1(writer, this._authenticationAlias);
      BinaryFileUtility.WriteVarBinary1(writer, this._authenticationUsername, new int?());
      BinaryFileUtility.WriteVarBinary1(writer, this._authenticationPassword, new int?());
      BinaryFileUtility.WriteVarBinary1(writer, this._authenticationKey, new int?());

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      // base.Read must run first because it restores Version, which chooses the branch below.
      base.Read(reader);

      var version = Version;
      if (version > 1)
      {
        JsonObject.ReadBson((IJsonReaderDictionary) this, reader, true);
        return;
      }

      // Version-1 data does not contain these fields, so they are reset. IsActive becomes true
      // here, while the JSON readers default it to false.
      this.IsActive = true;
      this.AuthenticationTypeId = (byte) 0;
      this.ChangeDate = DateTime.MinValue;
      this.DivisionId = 0;
      this.ObjectId = 0L;
      this.ObjectTypeId = (byte) 18;

      // Must read in exactly the order Write produced: id, alias, username, password, key, then
      // the end marker.
      this._id = reader.ReadInt32();
      BinaryFileUtility.ReadVarString1(reader, ref this._authenticationAlias);
      BinaryFileUtility.ReadVarBinary1(reader, ref this._authenticationUsername, true);
      BinaryFileUtility.ReadVarBinary1(reader, ref this._authenticationPassword, true);
      BinaryFileUtility.ReadVarBinary1(reader, ref this._authenticationKey, true);

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      // Credentials appear only as "****" when the array is not null, even if it is empty, or as a
      // non-breaking space when null. The division row is added only for a positive DivisionId.
      HtmlWriter htmlWriter = new HtmlWriter();
      htmlWriter.TableKeyValueRecord("Version", (object) Version);
      htmlWriter.TableKeyValueRecord("ID", (object) _id);
      htmlWriter.TableKeyValueRecord("Is-Active?", IsActive);
      if (0 < DivisionId)
        htmlWriter.TableKeyValueRecord("Division-ID",
          (object) MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, DivisionId));
      htmlWriter.TableKeyValueRecord("Authentication-Type",
        (object) (AvailableAuthenticationType) AuthenticationTypeId);
      htmlWriter.TableKeyValueRecord("Authentication-Alias", (object) _authenticationAlias);
      htmlWriter.TableKeyValueRecord("Authentication-Username",
        (object) (_authenticationUsername == null ? "&nbsp;" : "****"));
      htmlWriter.TableKeyValueRecord("Authentication-Password",
        (object) (_authenticationPassword == null ? "&nbsp;" : "****"));
      htmlWriter.TableKeyValueRecord("Authentication-Key",
        (object) (_authenticationKey == null ? "&nbsp;" : "****"));
      htmlWriter.TableKeyValueRecord("Change-Date",
        (object) DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTime));
      return htmlWriter.ToString();
    }

    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      HtmlWriter htmlWriter = new HtmlWriter();
      // Eleven header cells; GetMonitorContentPivoted must emit its cells in this same order for
      // the columns to line up.
      htmlWriter.Table().Tr()
        .Th((object) "ID").Th((object) "Is-Active?").Th((object) "Division-ID")
        .Th((object) "Object-Type").Th((object) "Object-ID").Th((object) "Authentication<br/>Type")
        .Th((object) "Alias").Th((object) "Username").Th((object) "Password")
        .Th((object) "Key").Th((object) "Change-Date (UTC)")
        .TrEnd();
      return htmlWriter.ToString();
    }

    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      HtmlWriter htmlWriter = new HtmlWriter();
      // A DivisionId of 0 or less shows as a non-breaking space instead of a link.
      htmlWriter.Tr().Td((object) _id).Td(IsActive)
        .Td((object) (0 < DivisionId
          ? MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, DivisionId)
          : "&nbsp;")).Td((object) (AvailableObjectType) ObjectTypeId);

      // The object id is linked through the job matching the object type. For any type other than
      // the four listed here, no cell is written for this column.
      switch ((AvailableObjectType) ObjectTypeId)
      {
        case AvailableObjectType.Division:
          htmlWriter.Td((object) MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, ObjectId));
          break;
        case AvailableObjectType.Product:
          htmlWriter.Td((object) MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, ObjectId));
          break;
        case AvailableObjectType.TestFolder:
          htmlWriter.Td((object) MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, ObjectId));
          break;
        case AvailableObjectType.Test:
          htmlWriter.Td((object) MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, ObjectId));
          break;
      }

      // Remaining cells follow the header order and mask the credentials the same way
      // GetMonitorContent does.
      htmlWriter.Td((object) (AvailableAuthenticationType) AuthenticationTypeId).Td((object) _authenticationAlias)
        .Td((object) (_authenticationUsername == null ? "&nbsp;" : "****"))
        .Td((object) (_authenticationPassword == null ? "&nbsp;" : "****"))
        .Td((object) (_authenticationKey == null ? "&nbsp;" : "****"))
        .Td((object) DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTime))
        .TrEnd();
      return htmlWriter.ToString();
    }

    /// <summary>
    /// Is this instance equal to a specified instance. Will try to match at least the Key.
    /// </summary>
    /// <param name="other">Instance to test.</param>
    /// <returns>True is equal to the specified value.</returns>
    public bool Equals(FeederAuthentication other)
    {
      // The base comparison runs first, followed by every persisted field. The override strings
      // are not compared, so two records that differ only in overrides are equal.
      return base.Equals(other)
             && this._id == other._id
             && this.IsActive.Equals(other.IsActive)
             && this.DivisionId.Equals(other.DivisionId)
             && this.AuthenticationTypeId.Equals(other.AuthenticationTypeId)
             && string.Equals(this._authenticationAlias, other._authenticationAlias)
             && ObjectUtility.Equals(this._authenticationUsername, other._authenticationUsername)
             && ObjectUtility.Equals(this._authenticationPassword, other._authenticationPassword)
             && ObjectUtility.Equals(this._authenticationKey, other._authenticationKey)
             && this.ChangeDate.Equals(other.ChangeDate)
             && this.ObjectId.Equals(other.ObjectId)
             && this.ObjectTypeId.Equals(other.ObjectTypeId);
    }

    public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
    {
      // The version is chosen before any other value because it decides below which fields get
      // random values.
      this.Version = RandomizeUtility.RandomByte(parameters, FeederAuthentication.RandomizeVersion);
      var version = Version;

      // These are the same defaults legacy binary Read uses, and they remain in place whenever the
      // chosen version is 2 or lower.
      AuthenticationTypeId = 0;
      IsActive = true;
      ChangeDate = DateTime.MinValue;
      DivisionId = 0;
      ObjectId = 0L;
      ObjectTypeId = (byte) 18;

      if (version > 2)
      {
        AuthenticationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationTypeId);
        IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
        ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
        DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
        ObjectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
        ObjectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
      }

      // Only type 0 gets a username. Example: version 3 with type 1 gives a null username, so
      // SetUsernameAndPassword takes its password-only branch and creates the key from the
      // password.
      var username = AuthenticationTypeId == (byte) 0
        ? RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUsername)
        : null;
      var password = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);

      // The Id range 1 to 1000 keeps Id positive, so IsDataValid then depends only on the alias
      // being non-empty.
      this._id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      AuthenticationAlias = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationAlias);
      this.SetUsernameAndPassword(username, password);
    }

    /// <summary>
    /// Returns null if the bytes or the key are null, or if DecryptString throws; the exception is
    /// caught here and does not reach the Internal properties.
    /// </summary>
    private string Decrypt(byte[] bytes)
    {
      string str = null;
      if (bytes != null && this._authenticationKey != null)
      {
        try
        {
          str = FeederAuthentication.EncryptSymmetricRinjdael.DecryptString(bytes, this._authenticationKey);
        }
        catch (Exception)
        {
        }
      }

      return str;
    }

    public void SetUsernameAndPassword(string username, string password)
    {
      // Leaves every field unchanged when it throws.
      if (username == null && password == null)
        throw new ArgumentException("Both username and password cannot be null.");

      if (username != null)
      {
        // Encrypt creates a new key on each call and replaces the old one, so the password is then
        // encrypted with EncryptWithExistingKey under that same key, and one key serves both
        // values.
        this._authenticationUsername = FeederAuthentication.EncryptSymmetricRinjdael.Encrypt(username, out this._authenticationKey);
        if (password != null)
          this._authenticationPassword = FeederAuthentication.EncryptSymmetricRinjdael.EncryptWithExistingKey(password, this._authenticationKey, true);
        else
          this._authenticationPassword = null;
      }
      else
      {
        // With no username, the password's Encrypt call is the one that creates the key.
        this._authenticationUsername = null;
        this._authenticationPassword
            = FeederAuthentication.EncryptSymmetricRinjdael.Encrypt(password, out this._authenticationKey);
      }
    }

    #endregion
  }
}
