/*
 * Holds one traceroute path error as an error code and how many times it occurred, keyed by the
 * code. It moves that pair through three forms: binary records, a three-element JSON array and
 * monitor HTML rows. Each reader takes fields in exactly the order its writer produces them, so
 * the two sides must change together. Aggregate merges a second entry by summing counters.
 * Randomize zeroes both fields, then fills version, code and counter from RandomizeUtility with
 * the caller's parameters and the static defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

[Serializable, DataContract]
public class TraceRoutePathErrorData : BaseVersionedData, ICloneable, IEquatable<TraceRoutePathErrorData>, IJsonReaderWriter, IKey, IRandomize
   {
   #region Static Fields

   /// <summary>
   /// Default randomization settings handed to RandomizeUtility together with the caller's
   /// parameters; the version default is the current version value.
   /// </summary>
   private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, (long) CurrentVersionValue);
   private static readonly RandomizeParameter RandomizeErrorCode = new(RandomizeErrorCodeKey, 12, 1, 4, 2);
   private static readonly RandomizeParameter RandomizeErrorCounter = new(RandomizeErrorCounterKey, 1, 100);

   #endregion

   #region Constants

   public const byte CurrentVersionValue = 1;

   public const string ClassName = "TraceRoutePathErrorData";

   public const string RandomizeVersionKey = "TraceRoutePathErrorData.Version";
   public const string RandomizeErrorCodeKey = "TraceRoutePathErrorData.ErrorCode";
   public const string RandomizeErrorCounterKey = "TraceRoutePathErrorData.ErrorCounter";

   /// <summary>
   /// Element count of the version-1 JSON array, holding version, error code and error counter in
   /// that order.
   /// </summary>
   private const int JsonSizeV1 = 3;

   #endregion

   #region Fields

   private int _errorCode;
   private int _errorCounter;

   #endregion

   #region Properties

   [DataMember]
   public int ErrorCode
      {
      get { return _errorCode; }
      set { _errorCode = value; }
      }

   [DataMember]
   public int ErrorCounter
      {
      get { return _errorCounter; }
      set { _errorCounter = value; }
      }

   public override byte CurrentVersion => CurrentVersionValue;

   public override int DictionaryCapacity => 5;

   /// <summary>
   /// Identity for keyed collections is the error code alone, so two entries with the same code but
   /// different counters share one key.
   /// </summary>
   public object Key
      {
      get { return _errorCode; }
      }

   #endregion

   #region IRandomize Members

   public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      Clear();

      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
      _errorCounter = RandomizeUtility.RandomInt(parameters, RandomizeErrorCounter);
      }

   #endregion

   #region Constructor

   public TraceRoutePathErrorData()
      {
      }

   /// <summary>
   /// The counter defaults to 1, so new TraceRoutePathErrorData(5) records a single occurrence of
   /// code 5.
   /// </summary>
   public TraceRoutePathErrorData(
      int errorCode,
      int errorCounter = 1)
      {
      _errorCode = errorCode;
      _errorCounter = errorCounter;
      }

   public TraceRoutePathErrorData(TraceRoutePathErrorData copyFrom)
      : base(copyFrom)
      {
      _errorCode = copyFrom._errorCode;
      _errorCounter = copyFrom._errorCounter;
      }

   #endregion

   #region Static Methods

   public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

   #endregion

   #region Public Methods

   public override void Write(BinaryWriter writer)
      {
      // Base fields come first, then two 4-byte integers and an end-of-record marker;
      // Read(BinaryReader) expects this exact sequence.
      base.Write(writer);

      writer.Write(_errorCode);
      writer.Write(_errorCounter);

      BinaryFileUtility.WriteEndOfRecord(writer);
      }

   public void Write(out JsonObject writer)
      {
      List<JsonObject> objects = new(JsonSizeV1);
      byte version = Version;
      objects.Add(new JsonObject(version));
      objects.Add(new JsonObject(_errorCode));
      objects.Add(new JsonObject(_errorCounter));
      writer = new JsonObject(objects);
      }

   public override void Read(BinaryReader reader)
      {
      base.Read(reader);

      _errorCode = reader.ReadInt32();
      _errorCounter = reader.ReadInt32();

      BinaryFileUtility.ReadEndOfRecord(reader);
      }

   public void Read(JsonObject reader)
      {
      // Checks the array against the expected size of 3 before indexing, then takes elements in
      // the order Write(out JsonObject) emits them.
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> objects = reader.ArrayObject;
      int index = 0;
      Version = (byte) objects[index++].IntegerObject;
      _errorCode = (int) objects[index++].IntegerObject;
      _errorCounter = (int) objects[index++].IntegerObject;
      }

   public override string GetMonitorHeader(MonitorFormat format)
      {
      HtmlWriter writer = new();
      // Opens the table and writes only the header row; GetMonitorContent supplies data rows,
      // which carry no table tag of their own.
      writer.Table().Tr().Th("Error<br/>Code").Th("Error<br/>Counter").TrEnd();

      return writer.ToString();
      }

   public override string GetMonitorContent(MonitorFormat format)
      {
      HtmlWriter writer = new();
      writer
         .Tr()
         .Td(_errorCode, "right")
         .Td(_errorCounter.ToString("n0", CultureInfo.InvariantCulture), "right")
         .TrEnd();

      return writer.ToString();
      }

   /// <inheritdoc />
   public bool Equals(TraceRoutePathErrorData other)
      {
      return Equals(other, true);
      }

   public bool Equals(
      TraceRoutePathErrorData other,
      bool includeIndexPath)
      {
      // Equal only when the base data, the code and the counter all match.
      return
         base.Equals(other) &&
         _errorCode.Equals(other._errorCode) &&
         _errorCounter.Equals(other._errorCounter);
      }

   public void Clear()
      {
      // Version is not reset here; only the code and counter return to zero.
      _errorCode = 0;
      _errorCounter = 0;
      }

   public void Aggregate(TraceRoutePathErrorData data)
      {
      // The error code is left untouched, so merging an entry with counter 4 into one with counter
      // 3 leaves 7 under this instance's code.
      _errorCounter += data._errorCounter;
      }

    public object Clone()
        {
        return new TraceRoutePathErrorData(this);
        }

    #endregion
    }
