using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// Represents the run-once Glimpse endpoint test.
  /// </summary>
  [KnownType(typeof(GlimpseEndpointInstantTest)),DataContract,Serializable]
  public class GlimpseEndpointRunOnceTest : BaseVersionedData,ICloneable,IEquatable<GlimpseEndpointRunOnceTest>,
                                            IJsonReaderWriter,IMonitorHeaderContentFooterPivoted,IRandomize
  {
    /// <summary>
    /// The current version of this class.
    /// </summary>
    public const byte CurrentVersionValue=3;

    /// <summary>
    /// The key prefix for randomized data in this class.
    /// </summary>
    public const string ClassName="GlimpseEndpointRunOnceTest";

    /// <summary>
    /// The randomize parameter key for the version.
    /// </summary>
    public const string RandomizeVersionKey=ClassName+".Version";

    /// <summary>
    /// The randomize parameter key for the additional instructions.
    /// </summary>
    public const string RandomizeAdditionalInstructionsKey=ClassName+".AdditionalInstructions";

    /// <summary>
    /// The randomize parameter key for the create time.
    /// </summary>
    public const string RandomizeCreateTimeUtcKey=ClassName+".CreateTimeUtc";

    /// <summary>
    /// The randomize parameter key for whether to create additional instructions.
    /// </summary>
    public const string RandomizeHasAdditionalInstructionsKey=ClassName+".HasAdditionalInstructions";

    /// <summary>
    /// The randomize parameter key for the test monitor type.
    /// </summary>
    public const string RandomizeMonitorTypeKey=ClassName+".MonitorType";

    /// <summary>
    /// The randomize parameter key for the site ID.
    /// </summary>
    public const string RandomizeSiteIdKey=ClassName+".SiteId";

    /// <summary>
    /// The randomize parameter key for the test bit flags.
    /// </summary>
    public const string RandomizeTestBitFlagsKey=ClassName+".TestBitFlags";

    /// <summary>
    /// The randomize parameter key for the URL string.
    /// </summary>
    public const string RandomizeUrlKey=ClassName+".Url";

    /// <summary>
    /// Short JSON keys for the dictionary form; Write and Read use literals for all but "ai", so a
    /// key changed here must also change at both of those literals.
    /// </summary>
    private const string JsonKeyAdditionalInstructions="ai";
    private const string JsonKeyCreateTimeUtc="c";
    private const string JsonKeyMonitorType="m";
    private const string JsonKeySiteId="s";
    private const string JsonKeyTestBitFlags="b";
    private const string JsonKeyUrl="u";

    /// <summary>
    /// The randomize parameter for the version.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion=new RandomizeParameter(RandomizeVersionKey,0x3);

    /// <summary>
    /// The randomize parameters for the additional instructions.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAdditionalInstructions=new EnglishStringRandomizeParameter(RandomizeAdditionalInstructionsKey,0x20,0x100);

    /// <summary>
    /// The randomizer parameters for the create time.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCreateTimeUtc=new RandomizeParameter(RandomizeCreateTimeUtcKey,0x00,0x64);

    /// <summary>
    /// The randomizer parameters for whether any instruction fields exist.
    /// </summary>
    private static readonly RandomizeParameter RandomizeHasAdditionalInstructions=new BooleanRandomizeParameter(RandomizeHasAdditionalInstructionsKey,0x19);

    /// <summary>
    /// The randomizer parameters for the monitor type.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMonitorType=new RandomizeParameter(RandomizeMonitorTypeKey,2,8,9,36,38);

    /// <summary>
    /// The randomizer parameters for the test bit flags.
    /// </summary>
    private static readonly RandomizeParameter RandomizeTestBitFlags=new RandomizeParameter(RandomizeTestBitFlagsKey,0,1);

    /// <summary>
    /// The randomizer parameters for the site ID.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSiteId=new RandomizeParameter(RandomizeSiteIdKey,0x64,0x3e8);

    /// <summary>
    /// The randomizer parameters for the URL string.
    /// </summary>
    private static readonly RandomizeParameter RandomizeUrl=new EnglishStringRandomizeParameter(RandomizeUrlKey,0x8,0x20);

    /// <summary>
    /// The additional instructions for this test.
    /// </summary>
    [DataMember]
    public string AdditionalInstructions
    {
      get
      {
        return _additionalInstructions;
      }
      set
      {
        // The setter caps the value at 4096 and passes RandomizeUrlKey, not
        // RandomizeAdditionalInstructionsKey, so any key-based handling in SetMember is filed
        // under the URL key.
        ConfigParameter.SetMember(ref _additionalInstructions,value,4096,RandomizeUrlKey,ConfigParameter.SetMemberOptions.None);
      }
    }

    /// <summary>
    /// Gets or sets the creation time (UTC).
    /// </summary>
    [
    IgnoreDataMember]
    public DateTime CreateTimeUtc { get; set; }

    /// <summary>
    /// Gets or sets the test monitor type.
    /// </summary>
    [DataMember]
    public AvailableMonitorType MonitorType { get; set; }

    /// <summary>
    /// Gets or sets the Glimpse site ID.
    /// </summary>
    [DataMember]
    public int SiteId { get; set; }

    /// <summary>
    /// Gets or sets the test bit flags.
    /// </summary>
    [DataMember]
    public AvailableEndpointTestBitFlags TestBitFlags { get; set; }

    /// <summary>
    /// Gets or sets the URL string to test.
    /// </summary>
    [DataMember]
    public string Url
    {
      get
      {
        return _url;
      }
      set
      {
        // The setter caps the URL at 4000; the copy constructor and Clear assign _url directly and
        // so skip this check.
        ConfigParameter.SetMember(ref _url,value,4000,RandomizeUrlKey,ConfigParameter.SetMemberOptions.None);
      }
    }

    /// <summary>
    /// The additional instructions for this test.
    /// </summary>
    private string _additionalInstructions;

    /// <summary>
    /// The URL string to test.
    /// </summary>
    private string _url;

    /// <summary>
    /// Gets the current version of the class used when serializing.
    /// </summary>
    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    /// <summary>
    /// Gets the capacity to use in constructing dictionaries from the members of this class.
    /// </summary>
    public override int DictionaryCapacity
    {
      get
      {
        // Initial capacity for the JSON dictionary; the class writes at most the version plus six
        // members, so this leaves some headroom.
        return 11;
      }
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public GlimpseEndpointRunOnceTest()
    {
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public GlimpseEndpointRunOnceTest( DateTime utcNow,FeederGlimpseSite site )
    {
      CreateTimeUtc=utcNow;
      MonitorType=site.EndpointMonitorType;
      SiteId=site.Id;
      Url=site.Host;
      // Only the site flags decide the test bit flags; see GetTestBitFlagsFromSite.
      TestBitFlags=GetTestBitFlagsFromSite(site);
    }

    /// <summary>
    /// Copy construct from another instance.
    /// </summary>
    /// <param name="copyFrom">The instance to copy from.</param>
    public GlimpseEndpointRunOnceTest( GlimpseEndpointRunOnceTest copyFrom )
    : base(copyFrom)
    {
      // Backing fields are copied directly so copying never goes through the setter limits again.
      _additionalInstructions=copyFrom._additionalInstructions;
      CreateTimeUtc=copyFrom.CreateTimeUtc;
      MonitorType=copyFrom.MonitorType;
      SiteId=copyFrom.SiteId;
      TestBitFlags=copyFrom.TestBitFlags;
      _url=copyFrom._url;
    }

    /// <summary>
    /// Gets the randomize parameters key-ed by parameter name that are used for randomized testing for the 
    /// specified version of this class.
    /// </summary>
    /// <param name="version">The version of this class to get.</param>
    /// <param name="parameters">The parameters buffer to update.</param>
    /// <returns>A dictionary with the parameters (or if the supplied parameter was not null, an updated version
    /// of it).</returns>
    public static IDictionary<string,RandomizeParameter> GetVersionParameters( byte version,
                                                                               IDictionary<string,RandomizeParameter> parameters )
    {
      // Versions below CurrentVersionValue get the parameter set for that version, so randomized
      // tests can produce older layouts.
      return RandomizeUtility.GetVersionParameters(version,parameters,CurrentVersionValue,RandomizeVersionKey);
    }

    /// <summary>
    /// Gets the Test Bit Flags for the specified site.
    /// </summary>
    /// <param name="site">The site.</param>
    /// <returns>The test bit flags.</returns>
    public static AvailableEndpointTestBitFlags GetTestBitFlagsFromSite( FeederGlimpseSite site )
    {
      var flags=AvailableEndpointTestBitFlags.None;
      // Only the single site flag bit 0x100000 is mapped; every other site flag bit leaves the
      // result at None.
      if( (site.GlimpseSiteFlags&0x100000)!=0 )
        flags|=AvailableEndpointTestBitFlags.BigObject;
      return flags;
    }

    /// <summary>
    /// Clone an object.
    /// </summary>
    /// <returns>The object.</returns>
    public virtual object Clone()
    {
      return new GlimpseEndpointRunOnceTest(this);
    }

    /// <summary>
    /// Writes the version and then the object as Bson to the provided binary writer.
    /// </summary>
    /// <param name="writer">The writer to write the object to.</param>
    public override void Write( BinaryWriter writer )
    {
      // Write the version.
      base.Write(writer);

      // Write the object as a Bson.
      JsonObject.WriteBson(this,writer,true,4);
    }

    /// <summary>
    /// Writes the object as a JSON dictionary.
    /// </summary>
    /// <param name="writer">The JSON object that is created.</param>
    public virtual void Write( out JsonObject writer )
    {
      Dictionary<string,JsonObject> dictionary=new Dictionary<string,JsonObject>(DictionaryCapacity);
      Write(dictionary);
      writer=new JsonObject(dictionary);
    }

    /// <summary>
    /// Write the class as a dictionary of key value pairs.
    /// </summary>
    /// <param name="writer">The writer to write the dictionary to.</param>
    public override void Write( IDictionary<string,JsonObject> writer )
    {
      // Write the version.
      base.WriteVersionWithKeyCasing(writer,false);

      // Write all the members.
      new JsonSerializationBuilder(writer).AddEntry("s",SiteId,0).
      AddEntry("u",_url,null).AddEntry("m",(byte)MonitorType,
                                       (byte)AvailableMonitorType.None).AddEntry("b",(byte)TestBitFlags,
                       (byte)0).AddEntry(JsonKeyAdditionalInstructions,_additionalInstructions,null);

      // DateTime.MinValue means no create time, so the "c" key is omitted; on Read a missing "c"
      // is expected to come back as MinValue so the round trip stays equal.
      if( !CreateTimeUtc.Equals(DateTime.MinValue) )
        new JsonSerializationBuilder(writer).AddEntry("c",CreateTimeUtc.GetString(DateTimeUtility.Format.Full),null);
    }

    /// <summary>
    /// Reads the version and then the object as Bson from the reader.
    /// </summary>
    /// <param name="reader">The reader (from JsonObject.WriteBson()).</param>
    public override void Read( BinaryReader reader )
    {
      // Read the version.
      base.Read(reader);

      // Read the object as a Bson.
      JsonObject.ReadBson(this,reader,true);
    }

    /// <summary>
    /// Read the class as a dictionary of key value pairs.
    /// </summary>
    /// <param name="reader">The reader to read the dictionary from.</param>
    public void Read( JsonObject reader )
    {
      // This rejects a non-dictionary JSON value up front instead of clearing as the bandwidth
      // class does.
      reader.ValidateDictionary();

      // Read the object.
      Read(reader.DictionaryObject);
    }

    /// <summary>
    /// Read the class as a dictionary of key value pairs.
    /// </summary>
    /// <param name="reader">The reader to read the dictionary from.</param>
    public override void Read( IDictionary<string,JsonObject> reader )
    {
      // Read the version.
      ReadWithKeyCasing(reader,false);

      // Read all of the members.
      var jsonReader=new JsonDeserializer(reader);
      // Key order does not matter on read, since each member is looked up by key.
      SiteId=jsonReader.GetInt("s");
      Url=jsonReader.GetString("u");
      // The time is written with Format.Full; Randomize truncates it to the millisecond so that,
      // for example, a tick value with sub-millisecond digits cannot break Equals after a round
      // trip.
      CreateTimeUtc=jsonReader.GetDateTime("c");
      MonitorType=(AvailableMonitorType)jsonReader.GetByte("m");
      AdditionalInstructions=jsonReader.GetString(JsonKeyAdditionalInstructions);
      // Flags and monitor type are stored as a byte, so enum values above 255 would be truncated
      // on write.
      TestBitFlags=(AvailableEndpointTestBitFlags)jsonReader.GetByte("b");
    }

    /// <summary>
    /// Resets all the class members to defaults.
    /// </summary>
    public virtual void Clear()
    {
      _additionalInstructions=null;
      CreateTimeUtc=DateTime.MinValue;
      // The cleared monitor type is Iping, not None, so a cleared instance still writes an "m"
      // entry unless Iping equals None.
      MonitorType=AvailableMonitorType.Iping;
      SiteId=0;
      TestBitFlags=AvailableEndpointTestBitFlags.None;
      _url=null;
    }

    /// <summary>
    /// Gets the monitor header for this class.
    /// </summary>
    /// <param name="format">The file format.</param>
    /// <returns>The header.</returns>
    public override string GetMonitorHeader( MonitorFormat format )
    {
      return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
    }

    /// <summary>
    /// Gets the monitor header for this class.
    /// </summary>
    /// <param name="format">The file format.</param>
    /// <returns>The header.</returns>
    public string GetMonitorHeaderPivoted( MonitorFormat format )
    {
      HtmlWriter w=new HtmlWriter();
      w.Tr();
      GetMonitorHeaderPivotedFields(w);
      w.TrEnd();
      return w.ToString();
    }

    /// <summary>
    /// Performs the work of the GetMonitorHeaderPivoted, so it can be overridden.
    /// </summary>
    /// <param name="w">The HTML writer.</param>
    protected virtual void GetMonitorHeaderPivotedFields( HtmlWriter w )
    {
      // Column order must match GetMonitorContentPivotedFields so each header lines up with its
      // cell.
      w.Th("Version").Th("Site-ID").Th("Create<br>Time (UTC)").Th("Url").Th("Monitor-Type").Th("Test-Bit-Flags").Th(
        "Additional-Instructions?");
    }

    /// <summary>
    /// Gets this monitor content.
    /// </summary>
    /// <param name="format">The file format.</param>
    /// <returns>The content.</returns>
    public override string GetMonitorContent( MonitorFormat format )
    {
      HtmlWriter w=new HtmlWriter();
      w.TableKeyValueRecord("Version",Version).TableKeyValueRecord("Site-ID",
                                                                   MonitorQuerySingleton.GetMonitorAnchor(
                                                                     FeederGlimpseSiteJob.Instance,SiteId,null)).
        TableKeyValueRecord("Create-Time (UTC)",CreateTimeUtc.GetString(DateTimeUtility.Format.RoundSeconds)).
        TableKeyValueRecord("URL",_url).TableKeyValueRecord("Monitor-Type",MonitorType).
        TableKeyValueRecord("Test-Bit-Flags",TestBitFlags);
      // The instructions row is shown only when text is present; the pivoted view shows a yes/no
      // cell instead.
      if( !String.IsNullOrEmpty(_additionalInstructions) )
        w.TableKeyValueRecord("Additional-Instructions",_additionalInstructions);
      return w.ToString();
    }

    /// <summary>
    /// Gets this monitor content.
    /// </summary>
    /// <param name="format">The file format.</param>
    /// <returns>The content.</returns>
    public string GetMonitorContentPivoted( MonitorFormat format )
    {
      HtmlWriter w=new HtmlWriter();
      w.Tr();
      GetMonitorContentPivotedFields(w);
      w.TrEnd();
      return w.ToString();
    }

    /// <summary>
    /// Performs the work of the GetMonitorContentPivoted, so it can be overridden.
    /// </summary>
    /// <param name="w">The HTML writer.</param>
    protected virtual void GetMonitorContentPivotedFields( HtmlWriter w )
    {
      // The last cell is a boolean, not the text, to keep pivoted rows short.
      w.Td(Version).Td(
        MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance,SiteId,null)).Td(
          CreateTimeUtc.GetString(DateTimeUtility.Format.RoundSeconds)).Td(_url).Td(MonitorType).Td(
            TestBitFlags).Td(!String.IsNullOrEmpty(_additionalInstructions));
    }

    /// <summary>
    /// Returns true if the specified parameter has the same member values as this instance.
    /// </summary>
    /// <param name="other">The parameter to compare.</param>
    public bool Equals( GlimpseEndpointRunOnceTest other )
    {
      // Strings are compared by value, so null and empty are treated as different.
      return base.Equals(other) && (SiteId.Equals(other.SiteId)&&String.Equals(_url,other._url))&&CreateTimeUtc.Equals(other.CreateTimeUtc)&&MonitorType.Equals(other.MonitorType)&&TestBitFlags.Equals(other.TestBitFlags)&&String.Equals(_additionalInstructions,other._additionalInstructions);
    }

    /// <summary>
    /// Randomize this instance.
    /// </summary>
    /// <param name="parameters">The randomization parameters.</param>
    public virtual void Randomize( IDictionary<string,RandomizeParameter> parameters )
    {
      Clear();
      // Version gates the fields below: version 2 adds instructions and version 3 adds test bit
      // flags, so older versions leave them at the Clear defaults.
      Version=RandomizeUtility.RandomByte(parameters,RandomizeVersion);
      SiteId=RandomizeUtility.RandomInt(parameters,RandomizeSiteId);
      Url=RandomizeUtility.RandomString(parameters,RandomizeUrl);
      CreateTimeUtc=RandomizeUtility.RandomDateTime(parameters,RandomizeCreateTimeUtc).TruncateToMillisecond(1);
      MonitorType=(AvailableMonitorType)RandomizeUtility.RandomByte(parameters,RandomizeMonitorType);
      // Reset again so a version-1 instance never carries instructions.
      _additionalInstructions=null;
      if( Version>1 )
      {
        // The boolean parameter decides whether instructions exist at all, so both null and
        // present cases get tested.
        if( RandomizeUtility.RandomBoolean(parameters,RandomizeHasAdditionalInstructions) )
          AdditionalInstructions=RandomizeUtility.RandomString(parameters,RandomizeAdditionalInstructions);
        if( Version>2 )
          TestBitFlags=(AvailableEndpointTestBitFlags)RandomizeUtility.RandomByte(parameters,RandomizeTestBitFlags);
      }
    }

    /// <summary>
    /// Creates the byte array used as the request body for this test.
    /// </summary>
    /// <returns>The byte array.</returns>
    public byte[] GetRequestBody()
    {
      // 1024 looks like an initial buffer size for the binary form that Write produces, starting
      // with the version.
      return BinaryFileUtility.ConvertToByteArray(this,1024);
    }
  }
}
