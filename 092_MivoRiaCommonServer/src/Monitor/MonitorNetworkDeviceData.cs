using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
  /// <summary>
  /// Provides all monitor network device data.
  /// </summary>
  public class MonitorNetworkDeviceData : BaseVersionedData, IKey, IJsonReaderWriter, IEquatable<MonitorNetworkDeviceData>, IRandomize, ICloneable
  {
     #region Public: Const, Static Member variable

    /// <summary>
    /// The current data version
    /// </summary>
    public const byte CurrentVersionValue = 1;

    /// <summary>
    /// Class name used in internal querying.
    /// </summary>
    public const string ClassName = "MonitorNetworkDeviceData";

    /// <summary>
    /// Randomize parameter key prefix - Name.
    /// </summary>
    public const string RandomizeNameKey = "MonitorNetworkDeviceData.Name";

    /// <summary>
    /// Randomize parameter key prefix - NetworkBytes.
    /// </summary>
    public const string RandomizeNetworkBytesKey = "MonitorNetworkDeviceData.NetworkBytes";

    /// <summary>
    /// Randomize parameter key prefix - NetworkBytesPercentage.
    /// </summary>
    public const string RandomizeNetworkBytesPercentageKey = "MonitorNetworkDeviceData.NetworkBytesPercentage";

    /// <summary>
    /// Randomize parameter key prefix - NetworkBytesReceived.
    /// </summary>
    public const string RandomizeNetworkBytesReceivedKey = "MonitorNetworkDeviceData.NetworkBytesReceived";

    /// <summary>
    /// Randomize parameter key prefix - NetworkBytesReceivedPercentage.
    /// </summary>
    public const string RandomizeNetworkBytesReceivedPercentageKey = "MonitorNetworkDeviceData.NetworkBytesReceivedPercentage";

    /// <summary>
    /// Randomize parameter key prefix - Version.
    /// </summary>
    public const string RandomizeVersionKey = "MonitorNetworkDeviceData.Version";

    #endregion
    #region Private: Const, Member variable

    /// <summary>
    /// The constant variable used for accessing the Json array size for v1 data.
    /// </summary>
    private const int JsonSizeV1 = 6;

    /// <summary>
    /// The maximum name length (used by the monitor).
    /// </summary>
    internal const int MaxNameLength = 128;

    #region Member variable

    /// <summary>
    /// The network bytes percentage
    /// </summary>
    private float _networkBytesPercentage;

    /// <summary>
    /// The network bytes received percentage
    /// </summary>
    private float _networkBytesReceivedPercentage;

    /// <summary>
    /// The network bytes
    /// </summary>
    private long _networkBytes;

    /// <summary>
    /// The network bytes received
    /// </summary>
    private long _networkBytesReceived;

    /// <summary>
    /// The name
    /// </summary>
    private string _name;

    #endregion

    #region Private: Randomize

    /// <summary>
    /// Randomize name parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Lowercase, 8, 24);

    /// <summary>
    /// Randomize networkBytes parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeNetworkBytes = new RandomizeParameter(RandomizeNetworkBytesKey, 100000, 1000000);

    /// <summary>
    /// Randomize networkBytesReceived parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeNetworkBytesReceived = new RandomizeParameter(RandomizeNetworkBytesReceivedKey, 1000, 100000);

    /// <summary>
    /// Randomize networkBytesPercentage parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeNetworkBytesPercentage = new RandomizeParameter(RandomizeNetworkBytesPercentageKey, 5, 10);

    /// <summary>
    /// Randomize networkBytesReceiveDPercentage parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeNetworkBytesReceivedPercentage = new RandomizeParameter(RandomizeNetworkBytesReceivedPercentageKey, 1, 5);

    /// <summary>
    /// Randomize version parameter
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    #endregion

    #endregion

    #region Public: Properties

    /// <summary>
    /// See <see cref="IKey" />.
    /// </summary>
    public string Name
    {
      get { return _name; }
      // The value is cut to at most MaxNameLength characters on the way in, so every path that
      // goes through this setter (the name constructor, JSON Read and Randomize) stores a name of
      // at most 128 characters.
      private set { _name = GetDeviceName(value); }
    }

    /// <summary>
    /// Gets or sets the network bytes.
    /// </summary>
    /// <value>
    /// The network bytes.
    /// </value>
    public long NetworkBytes
    {
      get { return _networkBytes; }
      set { _networkBytes = value; }
    }

    /// <summary>
    /// Gets or sets the network bytes percentage.
    /// </summary>
    /// <value>
    /// The network bytes percentage.
    /// </value>
    public float NetworkBytesPercentage
    {
      get { return _networkBytesPercentage; }
      set { _networkBytesPercentage = value; }
    }

    /// <summary>
    /// Gets or sets the network bytes received.
    /// </summary>
    /// <value>
    /// The network bytes received.
    /// </value>
    public long NetworkBytesReceived
    {
      get { return _networkBytesReceived; }
      set { _networkBytesReceived = value; }
    }

    /// <summary>
    /// Gets or sets the network bytes received percentage.
    /// </summary>
    /// <value>
    /// The network bytes received percentage.
    /// </value>
    public float NetworkBytesReceivedPercentage
    {
      get { return _networkBytesReceivedPercentage; }
      set { _networkBytesReceivedPercentage = value; }
    }

    /// <summary>
    /// Gets or sets the network bytes sent.
    /// </summary>
    /// <value>
    /// The network bytes sent.
    /// </value>
    public long NetworkBytesSent
    {
      // Derived rather than stored: total bytes minus received bytes. It is not serialized, and if
      // received ever exceeds total the result is negative. Example: 500000 total and 120000
      // received gives 380000 sent.
      get { return _networkBytes - _networkBytesReceived; }
    }

    /// <summary>
    /// Gets or sets the network bytes sent percentage.
    /// </summary>
    /// <value>
    /// The network bytes sent percentage.
    /// </value>
    public float NetworkBytesSentPercentage
    {
      // Derived in the same way from the two stored percentages. Example: 8.5 total and 3.0
      // received gives 5.5; the result can be negative if received is larger.
      get { return _networkBytesPercentage - _networkBytesReceivedPercentage; }
    }

    /// <summary>
    /// See <see cref="MivoRia.Common.Interfaces.Core.IKey" />
    /// </summary>
    public object Key
    {
      // The key is the stored name, which is already truncated, so two devices whose names share
      // the same first 128 characters end up with equal keys.
      get { return _name; }
    }

    /// <summary>
    /// Gets the current data version.
    /// </summary>
    /// <value>
    /// The current data version.
    /// </value>
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion

    #region Public: Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public MonitorNetworkDeviceData()
    {
    }

    /// <summary>
    /// Constructor #1.
    /// </summary>
    /// <param name="name">
    /// See <see cref="Name" />.
    /// </param>
    public MonitorNetworkDeviceData(string name)
    {
      // This assignment goes through the Name setter so the length limit applies. A null name
      // throws here because GetDeviceName reads its Length.
      Name = name;
    }

    /// <summary>
    /// Copying constructor.
    /// </summary>
    /// <param name="copyFrom">
    /// The object to copy from.
    /// </param>
    public MonitorNetworkDeviceData(MonitorNetworkDeviceData copyFrom)
      : base(copyFrom)
    {
      // Fields are copied directly and bypass the Name setter, so the copy keeps the source name
      // exactly as stored.
      _name = copyFrom._name;
      _networkBytes = copyFrom._networkBytes;
      _networkBytesPercentage = copyFrom._networkBytesPercentage;
      _networkBytesReceived = copyFrom._networkBytesReceived;
      _networkBytesReceivedPercentage = copyFrom._networkBytesReceivedPercentage;
    }

    #endregion

    #region Public: GetVersionParameters Method

    /// <summary>
    /// Gets the randomize parameters that are version specific. A special character will be appended to the
    /// parameter keys based on the given version. If the given version number is greater than the current data version (e.g.
    /// CurrentVersion), then only parameters for version 1 will be returned. Otherwise, only parameters
    /// for the given version will be returned.
    /// </summary>
    /// <param name="version"> The version to get the randomize parameters for. </param>
    /// <param name="parameters">
    /// The application randomize parameters. If null, adds random values for all randomize parameters.
    /// If not null, only adds missing parameters based on its random settings.
    /// </param>
    /// <returns> Randomize parameters </returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region Public: GetDeviceName

    /// <summary>
    /// Gets the device name.
    /// </summary>
    /// <param name="name">
    /// Name of the device.
    /// </param>
    /// <returns>
    /// Device name with a max length of <see cref="MaxNameLength" />.
    /// </returns>
    public static string GetDeviceName(string name)
    {
      string deviceName = name;

      // Names of 128 characters or fewer are returned unchanged. A null name throws when Length is
      // read.
      if (name.Length > MaxNameLength)
      {
        deviceName = name.Substring(0, MaxNameLength);
      }

      return deviceName;
    }

    #endregion

    #region Public: Serialization - Json/Binary Serialization

    /// <summary>
    /// See <see cref="ICloneable" />.
    /// </summary>
    /// <returns>
    /// See <see cref="ICloneable" />.
    /// </returns>
    public object Clone()
    {
      return new MonitorNetworkDeviceData(this);
    }

    /// <summary>
    /// See <see cref="IBinaryWriter" />.
    /// </summary>
    /// <param name="writer">
    /// See <see cref="IBinaryWriter" />.
    /// </param>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      // The binary field order must match Read exactly: name, total bytes, total percentage,
      // received bytes, received percentage. Reordering either method makes existing streams
      // unreadable.
      BinaryFileUtility.WriteVarString1(writer, _name);
      writer.Write(_networkBytes);
      writer.Write(_networkBytesPercentage);
      writer.Write(_networkBytesReceived);
      writer.Write(_networkBytesReceivedPercentage);
    }

    /// <summary>
    /// See <see cref="IBinaryReader" />.
    /// </summary>
    /// <param name="reader">
    /// See <see cref="IBinaryReader" />.
    /// </param>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // The name is read straight into the field, so binary reads skip the truncation that the
      // Name setter applies.
      BinaryFileUtility.ReadVarString1(reader, ref _name);
      _networkBytes = reader.ReadInt64();
      _networkBytesPercentage = reader.ReadSingle();
      _networkBytesReceived = reader.ReadInt64();
      _networkBytesReceivedPercentage = reader.ReadSingle();
    }

    /// <summary>
    /// See <see cref="IJsonWriter" />.
    /// </summary>
    /// <param name="writer">
    /// See <see cref="IJsonWriter" />.
    /// </param>
    public void Write(out JsonObject writer)
    {
      // The array layout is by position: version, name, bytes, bytes percentage, received,
      // received percentage. That is JsonSizeV1 (6) entries, and Read depends on this order.
      IList<JsonObject> list = new List<JsonObject>(JsonSizeV1);

      list.Add(new JsonObject((long)Version));
      list.Add(new JsonObject(_name));
      list.Add(new JsonObject(_networkBytes));
      list.Add(new JsonObject(_networkBytesPercentage));
      list.Add(new JsonObject(_networkBytesReceived));
      list.Add(new JsonObject(_networkBytesReceivedPercentage));
      
      writer = new JsonObject(list);
    }

    /// <summary>
    /// See <see cref="IJsonReader" />.
    /// </summary>
    /// <param name="reader">
    /// See <see cref="IJsonReader" />.
    /// </param>
    public void Read(JsonObject reader)
    {
      // This rejects an array that does not match the six-entry v1 layout before any element is
      // indexed.
      reader.ValidateArray(JsonSizeV1);

      var list = reader.ArrayObject;
      var i = 0;

      // Version is read first and narrowed to a byte. Values above 255 wrap around rather than
      // fail.
      Version = (byte)list[i++].IntegerObject;
      Name = list[i++].StringObject;
      _networkBytes = list[i++].IntegerObject;
      _networkBytesPercentage = (float)list[i++].FloatObject;
      _networkBytesReceived = list[i++].IntegerObject;
      _networkBytesReceivedPercentage = (float)list[i++].FloatObject;
    }

    #endregion

    #region Public: Idioms - SCG/Equals

    /// <summary>
    /// See <see cref="IEquatable{MonitorNetworkDeviceData}" />.
    /// </summary>
    /// <param name="other">
    /// See <see cref="IEquatable{MonitorNetworkDeviceData}" />.
    /// </param>
    /// <returns>
    /// See <see cref="IEquatable{MonitorNetworkDeviceData}" />.
    /// </returns>
    public bool Equals(MonitorNetworkDeviceData other)
    {
      // Floats are compared exactly, so values that differ only in the last bit count as unequal.
      // Passing a null other to this overload is not guarded here.
      bool equals = base.Equals(other) && _networkBytesPercentage.Equals(other._networkBytesPercentage) &&
                    _networkBytes.Equals(other._networkBytes) && _networkBytesReceived.Equals(other._networkBytesReceived) &&
                    _networkBytesReceivedPercentage.Equals(other._networkBytesReceivedPercentage) && string.Equals(_name, other._name);

      return equals;
    }

    #endregion

    #region Public: Randomize Method

    /// <summary>
    /// See <see cref="IRandomize" />.
    /// </summary>
    /// <param name="parameters">
    /// The application randomize parameters. If null, adds random values for all randomize parameters.
    /// If not null, only adds missing parameters based on its random settings.
    /// </param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Version is set first. NetworkBytesReceived is drawn from a lower range (1000 to 100000)
      // than NetworkBytes (100000 to 1000000), so the derived NetworkBytesSent stays non-negative
      // with the default parameters.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _networkBytesPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeNetworkBytesPercentage);
      _networkBytes = RandomizeUtility.RandomLong(parameters, RandomizeNetworkBytes);
      _networkBytesReceivedPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeNetworkBytesReceivedPercentage);
      _networkBytesReceived = RandomizeUtility.RandomLong(parameters, RandomizeNetworkBytesReceived);
      // Random names go through the Name setter. With the default range of 8 to 24 characters they
      // are never truncated.
      Name = RandomizeUtility.RandomString(parameters, RandomizeName);
    }

    #endregion
  }
}
