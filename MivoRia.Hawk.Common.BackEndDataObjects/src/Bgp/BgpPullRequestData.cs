using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
/// <summary>BGP pull request data.</summary>
public class BgpPullRequestData : BaseVersionedData, ICloneable, IEquatable<BgpPullRequestData>, IJsonReaderWriter,
  IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IRandomize
  {
  #region Enumerated Types

  /// <summary>BGP pull request types.</summary>
  public enum PullType : int
    {
    /// Tests, if any.
    BgpTests = 0, 

    /// Configuration, if any.
    BgpConfiguration = 1,

    /// Peers.
    BgpPeers = 2,

    /// Configured client ASN peers. 
    BgpClientAsns = 3,
    };

  #endregion

  #region Public Constants

  /// <summary>
  /// Randomize uses this version to decide which fields to fill: the RAI version only above 2 and
  /// the RAI restart flag only above 1.
  /// </summary>
  public new const byte CurrentVersionValue = 3;

  /// <summary>The class name.</summary>
  public const string ClassName = "BgpPullRequestData";

  public const string RandomizeVersionKey = "BgpPullRequestData.Version";

  public const string RandomizeHasMostRecentBgpTestTimestampKey = "BgpPullRequestData.HasMostRecentBgpTestTimestamp";
  public const string RandomizeIsRaiRestartKey = "BgpPullRequestData.IsRaiRestart";
  public const string RandomizeMACAddressKey = "BgpPullRequestData.MACAddress";
  public const string RandomizeMachineNameKey = "BgpPullRequestData.MachineName";
  public const string RandomizeMostRecentBgpTestTimestampKey = "BgpPullRequestData.MostRecentBgpTestTimestamp";
  public const string RandomizePullTypeKey = "BgpPullRequestData.PullType";
  public const string RandomizeRAIVersionKey = "BgpPullRequestData.RAIVersion";

  #endregion

  #region Private Constants

  private const byte ByteKeyRAIVersion = 0;
  private const byte ByteKeyMachineName = 1;
  private const byte ByteKeyMACAddress = 2;
  private const byte ByteKeyPullType = 3;
  private const byte ByteKeyMostRecentBgpTestTimestamp = 4;
  /// <summary>
  /// Byte keys are the field tags in the binary form, so each value must stay tied to its field
  /// once data has been written; new fields need new, unused numbers.
  /// </summary>
  private const byte ByteKeyIsRaiRestart = 5;

  private const string JsonKeyMachineName = "N";
  private const string JsonKeyMACAddress = "M";
  private const string JsonKeyPullType = "P";
  private const string JsonKeyMostRecentBgpTestTimestamp = "D";
  private const string JsonKeyIsRaiRestart = "R";
  /// <summary>
  /// JSON keys are single letters to keep messages short; renaming one makes older messages read
  /// back with that field missing.
  /// </summary>
  private const string JsonKeyRAIVersion = "Z";

  #region Local Class Data

  #region Randomize Parameters

  private static readonly RandomizeParameter RandomizeVersion =
    new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

  private static readonly RandomizeParameter RandomizeHasMostRecentBgpTestTimestamp =
    new BooleanRandomizeParameter(RandomizeHasMostRecentBgpTestTimestampKey, 50);

  private static readonly RandomizeParameter RandomizeIsRaiRestart =
    new BooleanRandomizeParameter(RandomizeIsRaiRestartKey, 20);

  private static readonly RandomizeParameter RandomizeMachineName =
    new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);

  private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey,
    RandomizeStringCase.UpperCase, 12);

  private static readonly RandomizeParameter RandomizeMostRecentBgpTestTimestamp =
    new RandomizeParameter(RandomizeMostRecentBgpTestTimestampKey, 1, 100);

  /// <summary>
  /// The range runs from 0 to the highest PullType, so a new pull type added after BgpClientAsns is
  /// only generated if this bound is moved to it.
  /// </summary>
  private static readonly RandomizeParameter RandomizePullType = new RandomizeParameter(RandomizePullTypeKey, 0,
    (int) PullType.BgpClientAsns);

  /// <summary>
  /// The empty string in this list lets tests cover a request with no RAI version, which the
  /// RaiVersion setter stores as null.
  /// </summary>
  private static readonly RandomizeParameter RandomizeRAIVersion = new RandomizeParameter(RandomizeRAIVersionKey,
    new [] {"1.0.0.0", "1.1.0.0", "1.2.3.0", "1.3.4.5", string.Empty});

  #endregion

  #endregion

  #endregion

  #region Public Properties

  /// <summary>Gets or sets a value indicating whether the RAI restart.</summary>
  /// <value>true if it's RAI restart, false if not.</value>
  public bool IsRaiRestart { get; set; }

  /// <summary>Gets or sets the most recent test timestamp for BGP.</summary>
  /// <value>The most recent test timestamp for BGP.</value>
  public DateTime? MostRecentBgpTestTimestamp { get; set; }

  /// <summary>Gets or sets the type of the BgpPullRequestData.PullType property.</summary>
  /// <value>BgpPullRequestData.PullType.</value>
  public PullType PullTypeValue { get; set; }

  #endregion

  #region Private Data

  /// <summary>Gets or sets the version of the rai.</summary>
  /// <value>The version of the rai.</value>
  public UInt16 [] RaiVersion
    {
    get { return _raiVersion; }

    set
      {
      // A null or empty array is stored as null, so "no version" has one form and the monitor,
      // equality and serializers need handle only null.
      int length = value == null ? 0 : value.Length;

      if(length > 0)
        {
        // The array is copied so a caller changing its own array later cannot change this object.
        _raiVersion = new UInt16[length];
        Array.Copy(value, _raiVersion, length);
        }
      else
        {
        _raiVersion = null;
        }
      }
    }

  /// <summary>Gets or sets the rai version as string.</summary>
  /// <value>The rai version string.</value>
  public string RaiVersionString
    {
    get { return BgpMostRecentTestCacheJob.GetRaiVersionString(_raiVersion); }

    // The string is parsed into the same array form the setter stores, so the string and array
    // views always agree.
    set { _raiVersion = BgpMostRecentTestCacheJob.ParseRaiVersionString(value); }
    }

  /// <summary>Gets or sets the MAC address.</summary>
  /// <value>The MAC address.</value>
  public string MACAddress
    {
    get { return _macAddress; }

    set
      {
      // Values longer than 255 characters are handled by SetMember with the LogError option
      // instead of being stored as given.
      ConfigParameter.SetMember(ref _macAddress, value, 255, RandomizeMACAddressKey,
        ConfigParameter.SetMemberOptions.LogError);
      }
    }

  /// <summary>Gets or sets the name of the machine.</summary>
  /// <value>The name of the machine.</value>
  public string MachineName
    {
    get { return _machineName; }

    set
      {
      ConfigParameter.SetMember(ref _machineName, value, 255, RandomizeMachineNameKey,
        ConfigParameter.SetMemberOptions.LogError);
      }
    }

  /// <summary>Gets the version of the software that created this.</summary>
  /// <value>The current version.</value>
  public override byte CurrentVersion { get { return CurrentVersionValue; } }

  /// <summary>Gets the number of dictionary entries.</summary>
  /// <value>The number of dictionary entries.</value>
  public override int DictionaryCapacity { get { return 7; } }

  #endregion

  #region Constructor

  /// <summary>Default constructor.</summary>
  public BgpPullRequestData()
    {}

  /// <summary>Copy constructor.</summary>
  /// <param name="copyFrom">
  ///   Source for the copy.
  /// </param>
  public BgpPullRequestData( BgpPullRequestData copyFrom ) : base( copyFrom )
    {
    // The backing fields are copied directly, so the 255-character check in the setters is not run
    // again on values that already passed it.
    _machineName = copyFrom._machineName;
    _macAddress = copyFrom._macAddress;
    PullTypeValue = copyFrom.PullTypeValue;
    MostRecentBgpTestTimestamp = copyFrom.MostRecentBgpTestTimestamp;
    IsRaiRestart = copyFrom.IsRaiRestart;
    // Going through the setter makes a new array, so the copy and the source never share one
    // version array.
    RaiVersion = copyFrom.RaiVersion;
    }

  #endregion

  #region Public Methods

  /// <summary>Gets the version parameters.</summary>
  /// <param name="version">     The version.</param>
  /// <param name="parameters">  The parameters.</param>
  /// <returns>The version parameters.</returns>
  public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version,
    IDictionary<string, RandomizeParameter> parameters )
    {
    return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

  #endregion

  #region IEquatable

  /// <summary>Clone method.</summary>
  /// <returns>A copy of this instance.</returns>
  public Object Clone() { return new BgpPullRequestData(this); }

  /// <summary>Test for equality.</summary>
  /// <param name="other">
  ///   Other instance.
  /// </param>
  /// <returns>true if the objects are considered equal, false if they are not.</returns>
  public bool Equals( BgpPullRequestData other )
    {
    // RAI versions are compared as strings, so two null arrays count as equal, as do two arrays
    // that give the same text.
    return
    string.Equals(RaiVersionString, other.RaiVersionString) && string.Equals(_machineName, other._machineName) &&
    string.Equals(_macAddress, other._macAddress) && PullTypeValue.Equals(other.PullTypeValue) &&
    MostRecentBgpTestTimestamp.Equals(other.MostRecentBgpTestTimestamp) && IsRaiRestart.Equals(other.IsRaiRestart);
    }
  #endregion

  #region Monitoring

  /// <summary>Gets monitor content.</summary>
  /// <param name="format">
  ///   Output format (e.g. MonitorFormat.Console).
  /// </param>
  /// <returns>The monitor content.</returns>
  public override string GetMonitorContent( MonitorFormat format )
    {
    var content = new HtmlWriter();

    content.TableKeyValueRecord("RAI-Version", RaiVersionString).TableKeyValueRecord("Machine-Name", _machineName)
      .TableKeyValueRecord("MAC-Address", _macAddress).TableKeyValueRecord("Pull-Type", PullTypeValue);

    // The timestamp row appears only when a value is set, and the restart row only when the flag
    // is true, so unset values leave no empty rows.
    if(MostRecentBgpTestTimestamp != null)
      {
      content
      .TableKeyValueRecord("Most-Recent-BGP-Test-Timestamp (UTC)", DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value,
        DateTimeUtility.Format.Verbose));
      }

    if(IsRaiRestart)
      content.TableKeyValueRecord("Is-RAI-Restart?", true);

    return content.ToString();
    }

  /// <summary>Gets monitor header.</summary>
  /// <param name="format">
  ///   Output format (e.g. MonitorFormat.Console).
  /// </param>
  /// <returns>The monitor header.</returns>
  public override string GetMonitorHeader( MonitorFormat format )
    {
    var header = new HtmlWriter();

    header.Table().TableKeyValueHeader();

    return header.ToString();
    }
  #endregion

  #region Serialization

  #region IJsonReader

  /// <summary>Randomize method.</summary>
  /// <param name="parameters">Options for controlling the operation.</param>
  [SuppressMessage("Microsoft.Usage", "CA1806")]
  public void Randomize( IDictionary<string, RandomizeParameter> parameters )
    {
    // Version is set first because the branches below depend on it; an older version gives a
    // message without the fields it did not have.
    Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

    byte version = Version;

    MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
    MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);

    PullTypeValue = (PullType) RandomizeUtility.RandomByte(parameters, RandomizePullType);

    // Every optional field is cleared before the choices below, so values from an earlier call
    // never remain.
    MostRecentBgpTestTimestamp = null;
    IsRaiRestart = false;
    _raiVersion = null;
    if(version > 2)
      RaiVersionString = RandomizeUtility.RandomString(parameters, RandomizeRAIVersion);

    // Only BgpTests requests can carry a last test time, and only BgpConfiguration requests can
    // carry the restart flag; other pull types leave both cleared.
    switch(PullTypeValue)
      {
    case PullType.BgpTests :
      // With the chance set to 50, about half of the generated test requests have no timestamp,
      // which tests the null path.
      if(RandomizeUtility.RandomBoolean(parameters, RandomizeHasMostRecentBgpTestTimestamp))
        MostRecentBgpTestTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentBgpTestTimestamp);

      break;

    case PullType.BgpConfiguration :
      if(version > 1)
        IsRaiRestart = RandomizeUtility.RandomBoolean(parameters, RandomizeIsRaiRestart);

      break;
      }
    }

  /// <summary>Reads a JSON object byte dictionary.</summary>
  /// <param name="reader">The reader to read from.</param>
  public void Read( IDictionary<byte, JsonObject> reader )
    {
    var deserializer = new JsonByteDeserializer(reader);

    // Values go through the property setters, so the length check and the empty-to-null rule apply
    // to incoming data too.
    RaiVersionString = deserializer.GetString(ByteKeyRAIVersion);
    MachineName = deserializer.GetString(ByteKeyMachineName);
    MACAddress = deserializer.GetString(ByteKeyMACAddress);
    // The number is cast without a range check, so a value outside the enum stays as an undefined
    // PullType.
    PullTypeValue = (PullType) deserializer.GetInt(ByteKeyPullType);
    MostRecentBgpTestTimestamp = deserializer.GetDateTimeNullable(ByteKeyMostRecentBgpTestTimestamp);
    IsRaiRestart = deserializer.GetBool(ByteKeyIsRaiRestart);
    }

  /// <summary>Reads a JSON object dictionary.</summary>
  /// <param name="reader">The reader to read from.</param>
  public override void Read( IDictionary<string, JsonObject> reader )
    {
    var deserializer = new JsonDeserializer(reader);

    RaiVersionString = deserializer.GetString(JsonKeyRAIVersion);
    MachineName = deserializer.GetString(JsonKeyMachineName);
    MACAddress = deserializer.GetString(JsonKeyMACAddress);
    PullTypeValue = (PullType) deserializer.GetInt(JsonKeyPullType);
    MostRecentBgpTestTimestamp = deserializer.GetDateTimeNullable(JsonKeyMostRecentBgpTestTimestamp);
    IsRaiRestart = deserializer.GetBool(JsonKeyIsRaiRestart);
    }

  /// <summary>Reads from binary reader.</summary>
  /// <param name="reader">The reader to read from.</param>
  public override void Read( BinaryReader reader )
    {
    base.Read(reader);

    // The base version header is read first, and then the fields from the byte-keyed BSON form;
    // this order must match the one in Write(BinaryWriter).
    JsonObject.ReadByteBson(this, reader, true);
    }
  /// <summary>
  /// Reads the specified JSON object from a dictionary, byte dictionary or unparsed string
  /// </summary>
  /// <param name="reader">The JSON object.</param>
  public void Read( JsonObject reader )
    {
    // Both the string-keyed and the byte-keyed form are accepted, since the same message can
    // arrive in either; any other JSON shape is rejected.
    if(reader.IsDictionary)
      Read(reader.DictionaryObject);
    else if(reader.IsByteDictionary)
      Read(reader.ByteDictionaryObject);
    else
      throw new ArgumentException("Invalid JSON object");
    }

  /// <summary>Converts this object to a string.</summary>
  /// <returns>A string that represents this object.</returns>
  public override string ToString()
    {
    var writer = new Dictionary<string, JsonObject>();

    Write(writer);

    var jsonWriter = new JsonObject(writer);

    return jsonWriter.ToString();
    }

  #endregion

  #region IJsonWriter

  /// <summary>Writes to a dictionary.</summary>
  /// <param name="writer">The Dictionary&lt;byte,JsonObject&gt; to write to.</param>
  public void Write( IDictionary<byte, JsonObject> writer )
    {
    var serializer = new JsonSerializationByteBuilder(writer);

    // A missing timestamp is written as a null entry, and a set one in sortable text form, which
    // GetDateTimeNullable reads back.
    serializer.AddEntry(ByteKeyRAIVersion, RaiVersionString).AddEntry(ByteKeyMACAddress, _macAddress).AddEntry(ByteKeyMachineName,
      _machineName).AddEntry(ByteKeyPullType, (int) PullTypeValue).AddEntry(ByteKeyMostRecentBgpTestTimestamp,
      MostRecentBgpTestTimestamp != null
      ? DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value, DateTimeUtility.Format.Sortable)
      : null).AddEntry(ByteKeyIsRaiRestart, IsRaiRestart);
    }

  /// <summary>Writes the JSON object to a dictionary.</summary>
  /// <param name="writer">The Dictionary&lt;string,JsonObject&gt; to write to.</param>
  public override void Write( IDictionary<string, JsonObject> writer )
    {
    var serializer = new JsonSerializationBuilder(writer);

    serializer.AddEntry(JsonKeyRAIVersion, RaiVersionString).AddEntry(JsonKeyMachineName, _machineName).AddEntry(JsonKeyMACAddress,
      _macAddress).AddEntry(JsonKeyPullType, (int) PullTypeValue).AddEntry(JsonKeyMostRecentBgpTestTimestamp,
        MostRecentBgpTestTimestamp != null
        ? DateTimeUtility.GetString(MostRecentBgpTestTimestamp.Value, DateTimeUtility.Format.Sortable)
        : null).AddEntry(JsonKeyIsRaiRestart, IsRaiRestart);
    }

  /// <summary>Writes to a binary writer.</summary>
  /// <param name="writer">The BinaryWriter to write to.</param>
  public override void Write( BinaryWriter writer )
    {
    base.Write(writer);

    // The base header is written first, in the same order that Read(BinaryReader) reads it.
    JsonObject.WriteByteBson(this, writer, true, (byte) 4);
    }
  /// <summary>Writes the specified JSON object.</summary>
  /// <param name="writer">The JSON object.</param>
  public void Write( out JsonObject writer )
    {
    // The dictionary is given DictionaryCapacity up front, so the six writes do not grow it.
    var writerDict = new Dictionary<string, JsonObject>(DictionaryCapacity);

    Write(writerDict);

    writer = new JsonObject(writerDict);
    }

  #endregion

  #endregion

  #region Private Methods

  #region Initialization

  /// <summary>Resets.</summary>
  public void Reset()
    {
    Version = CurrentVersionValue;
    IsRaiRestart = false;
    _macAddress = null;
    _machineName = null;
    // Reset clears the timestamp to null, so after Reset the monitor shows no timestamp row and
    // Write sends no value.
    MostRecentBgpTestTimestamp = null;
    PullTypeValue = PullType.BgpTests;
    _raiVersion = null;
    }
  #endregion

  #endregion

  #region Private Data

  private UInt16 [] _raiVersion = null;

  private string _machineName = null;

  private string _macAddress = null;

  #endregion
  }
}
