/*
 * Tracks, for one sonar group and device pair, when a bandwidth run was last requested and last
 * answered, and decides whether another run may start. Binary and JSON serialization go through
 * SerializationLinker, which works from the CPMember attributes on the four properties. Merge
 * folds in another record by keeping the later of each timestamp. CanScheduleAgain checks both
 * timestamps against timing settings held by GlimpseEndpointBandwidthRunsDictionaryJob.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// Holds the latest bandwidth run request and response times for a device in a sonar group.
  /// </summary>
  [CPDataContract(32,AllowSchemaGeneration=false)]
  public class GlimpseEndpointBandwidthRunData : BaseVersionedDataAutoMember,IEquatable<GlimpseEndpointBandwidthRunData>,
                                                  IJsonReaderWriter,IKey
  {
    /// <summary>
    /// The initial version of this class.
    /// </summary>
    public const byte CurrentVersionValue=1;

    /// <summary>
    /// The name of the class used for randomizing the test.
    /// </summary>
    public const string ClassName="GlimpseEndpointBandwidthRunData";

    [CPMember(1,JsonKey=JsonKeySonarGroupId)]
    public int SonarGroupId { get; set; }

    [CPMember(2,JsonKey=JsonKeyDeviceId)]
    public long DeviceId { get; set; }

    [CPMember(3,JsonKey=JsonKeyLastRequestTimestamp)]
    public DateTime LastRequestTimestamp { get; set; }

    [CPMember(4,JsonKey=JsonKeyLastResponseTimestamp)]
    public DateTime LastResponseTimestamp { get; set; }

    private const byte ByteKeySonarGroupId=1;
    private const byte ByteKeyDeviceId=2;
    private const byte ByteKeyLastRequestTimestamp=3;
    private const byte ByteKeyLastResponseTimestamp=4;

    /// <summary>
    /// These short strings are the member names in the JSON output, linked to the properties
    /// through their CPMember attributes, so changing one changes the stored format.
    /// </summary>
    private const string JsonKeyDeviceId="d";
    private const string JsonKeyLastRequestTimestamp="lrq";
    private const string JsonKeyLastResponseTimestamp="lrs";
    private const string JsonKeySonarGroupId="sg";

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    public GlimpseEndpointBandwidthRunData()
    {
    }

    /// <summary>
    /// Both timestamps stay at DateTime.MinValue, so CanScheduleAgain returns true for a new record
    /// at any realistic utcNow.
    /// </summary>
    public GlimpseEndpointBandwidthRunData( int sonarGroupId,long deviceId )
    {
      SonarGroupId=sonarGroupId;
      DeviceId=deviceId;
    }

    public object Key
    {
      get
      {
        // A value tuple compares by its items, so two records for the same group and device give
        // equal keys.
        return (SonarGroupId,DeviceId);
      }
    }

    public static IDictionary<string,RandomizeParameter> GetVersionParameters( byte version,
                                                                               IDictionary<string,RandomizeParameter>
                                                                                 parameters )
    {
      // The current version and the version key are passed on, so the shared utility builds the
      // parameters for this class.
      return RandomizeUtility.GetVersionParameters(version,parameters,CurrentVersionValue,"GlimpseEndpointBandwidthRunData.Version");
    }

    public bool Equals( GlimpseEndpointBandwidthRunData other )
    {
      return this.AutoMemberEquals(other);
    }

    /// <summary>
    /// Writes the class using a binary writer.
    /// </summary>
    /// <param name="writer">The binary writer to use.</param>
    public override void Write( BinaryWriter writer )
    {
      SerializationLinker<GlimpseEndpointBandwidthRunData>.SerializeByteKeys(writer,this);
    }

    /// <summary>
    /// Read the class using a binary reader.
    /// </summary>
    /// <param name="reader">The binary reader to use.</param>
    public override void Read( BinaryReader reader )
    {
      var self=this;
      // In a class, this cannot be passed by ref, so the instance goes through a local that the
      // linker fills.
      SerializationLinker<GlimpseEndpointBandwidthRunData>.DeserializeByteKeys(reader,ref self);
    }

    public void Write( out JsonObject json )
    {
      // The dictionary overload below fills this, and the result is then wrapped as a single JSON
      // object.
      Dictionary<string,JsonObject> dictionary=new Dictionary<string,JsonObject>();
      Write(dictionary);
      json=new JsonObject(dictionary);
    }

    public void Read( JsonObject json )
    {
      // A JSON value that is not a dictionary resets the instance through Clear and does not
      // throw.
      if( json.IsDictionary )
        Read(json.DictionaryObject);
      else
        Clear();
    }

    public override void Write( IDictionary<string,JsonObject> writer )
    {
      SerializationLinker<GlimpseEndpointBandwidthRunData>.SerializeJson(this,writer);
    }

    public override void Read( IDictionary<string,JsonObject> reader )
    {
      var self=this;
      SerializationLinker<GlimpseEndpointBandwidthRunData>.DeserializeJson(reader,ref self);
    }

    /// <summary>
    /// Merges an updated version of the class into this one.
    /// </summary>
    /// <param name="otherData">The new version of this class.</param>
    public void Merge( GlimpseEndpointBandwidthRunData otherData )
    {
      // Each timestamp is taken separately: with request 10:00 and response 10:05 here, and
      // request 10:10 and response 10:02 in otherData, the result is request 10:10 and response
      // 10:05.
      if( LastRequestTimestamp<otherData.LastRequestTimestamp )
        LastRequestTimestamp=otherData.LastRequestTimestamp;
      if( LastResponseTimestamp<otherData.LastResponseTimestamp )
        LastResponseTimestamp=otherData.LastResponseTimestamp;
    }

    public bool CanScheduleAgain( DateTime utcNow )
    {
      // Both tests must pass. The last response must be at least TimeBetweenBandwidthRuns old, and
      // the last request at least RequestTimeoutSecs seconds old, so an unanswered request blocks
      // a new run until its timeout passes.
      return
        (LastResponseTimestamp<=
         utcNow.Subtract(GlimpseEndpointBandwidthRunsDictionaryJob.TimeBetweenBandwidthRuns)
         &&LastRequestTimestamp<=
         utcNow.AddSeconds(-GlimpseEndpointBandwidthRunsDictionaryJob.RequestTimeoutSecs));
    }
  }
}
