/*
 * Holds a versioned license record made of an id, a change date, an ISP flag and lists of internet
 * service ids and region ids. It is built from an associated database record, whose
 * comma-separated region text is parsed, or by copying another instance. It serializes through
 * protobuf members 1 to 5 and through Write and Read with short JSON keys. AddInternetServiceId
 * keeps a private hash set in step with the service list so that duplicates are dropped. Only that
 * method fills the set, so ids placed in the list by Read, protobuf or the copy constructor are
 * not in it.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

using System;
using System.Collections.Generic;
using DataObjectsEF;

[CPDataContract(ProtoContractContext = "Internal", AllowByteKeySerialization = false, AllowProtoBufSerialization = true, AllowSchemaGeneration = false)]
[ProtoContract]
public class FeederInternetWeatherLicenseSelective : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederInternetWeatherLicenseSelective>, IKey, IName, IRandomize
{
    public const string ClassName = "FeederInternetWeatherLicenseSelective";
    public const byte CurrentVersionValue = 1;
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "I";
    private const string JsonKeyIspEnabled = "ISP";
    private const string JsonKeyListInternetServiceIds = "IS";
    private const string JsonKeyListInternetServiceRegionIds = "ISR";
    [AutoMember]
    [ProtoMember(1)]
    public DateTime ChangeDate { get; set; }
    [AutoMember(RndMinValue = 1)]
    [ProtoMember(2)]
    public int Id { get; set; }
    [AutoMember]
    [ProtoMember(3)]
    public bool IspEnabled { get; set; }
    [AutoMember(RndHasValuePercentage = 100,RndMinCount = 1, RndMaxCount = 20)]
    [AutoMember(RndName = "$Value", RndMinValue = 1, RndMaxValue = 1000)]
    [ProtoMember(4)]
    public List<int> ListInternetServiceIds { get; set; }
    /// <summary>
    /// Random region ids stay in 1 to 4, the same range the record constructor accepts.
    /// </summary>
    [AutoMember(RndHasValuePercentage = 100, RndMinCount = 1, RndMaxCount = 4)]
    [AutoMember(RndName = "$Value", RndMinValue = 1, RndMaxValue = 4)]
    [ProtoMember(5)]
    public List<byte> ListInternetServiceRegionIds { get; set; }
    /// <summary>
    /// Null lists count as zero, so callers and the copy constructor can test for emptiness without
    /// a null check.
    /// </summary>
    public int CountInternetServiceRegionIds => ListInternetServiceRegionIds?.Count ?? 0;
    public int CountInternetServiceIds => ListInternetServiceIds?.Count ?? 0;
    /// <summary>
    /// Holds only ids added through AddInternetServiceId and has no AutoMember attribute.
    /// </summary>
    private HashSet<int> SetInternetServiceIds { get; set; }
    public override byte CurrentVersion => CurrentVersionValue;
    public override int DictionaryCapacity => 7;
    public object Key => Id;
    public string Name => $"Internet Sonar Contract License #{Id}";
    public override bool SerializeUsingProtobuf => true;
    public FeederInternetWeatherLicenseSelective()
    {
        
    }

    public FeederInternetWeatherLicenseSelective(AssociatedInternetWeatherLicenseSelective record)
    {
        ChangeDate = record.ChangeDate;
        IspEnabled = record.IspEnabled;
        Id = record.Id;
        // Example: " 2,5,2, x,1" keeps 2, drops 5 as out of range, drops the second 2 as a
        // duplicate, drops x as unparsable and keeps 1, giving [2, 1] in input order. Null or
        // empty text leaves the list null.
        string denormalizedRegionIds = record.DenormalizedRegionIds;
        if (!string.IsNullOrEmpty(denormalizedRegionIds))
        {
            string[] unparsedRegionIds = denormalizedRegionIds.Split(',', StringSplitOptions.None);
            int count = unparsedRegionIds.Length;
            HashSet<byte> regionIds = new HashSet<byte>();
            for (int i = 0; i < count; i++)
            {
                string id = unparsedRegionIds[i].Trim();
                if (byte.TryParse(id, out byte regionId) && regionId >= 1 && regionId <= 4)
                {
                    if (regionIds.Add(regionId))
                    {
                        // The list is created on the first accepted id, so text with no valid ids
                        // leaves it null rather than empty.
                        ListInternetServiceRegionIds ??= new List<byte>(7);
                        ListInternetServiceRegionIds.Add(regionId);
                    }
                }
            }
        }
    }
    
    public FeederInternetWeatherLicenseSelective(FeederInternetWeatherLicenseSelective copyFrom)
        : base(copyFrom)
    {
        ChangeDate = copyFrom.ChangeDate;
        Id = copyFrom.Id;
        IspEnabled = copyFrom.IspEnabled;
        // New lists are allocated so the copy does not share them with the source; empty source
        // lists stay null in the copy.
        if (0 < copyFrom.CountInternetServiceRegionIds)
            ListInternetServiceRegionIds = new List<byte>(copyFrom.ListInternetServiceRegionIds);
        if(0 < copyFrom.CountInternetServiceIds)
            ListInternetServiceIds = new List<int>(copyFrom.ListInternetServiceIds);
    }

    public override object
        Clone() => new FeederInternetWeatherLicenseSelective(this);

    /// <summary>
    /// Equality is delegated to ObjectUtility.AutoMemberEquals.
    /// </summary>
    public bool
        Equals(FeederInternetWeatherLicenseSelective other) =>
        ObjectUtility.AutoMemberEquals(this, other);

    /// <summary>
    /// Only the id is checked; the lists may be null or empty.
    /// </summary>
    public bool IsDataValid() => Id > 0;

    public override void Write(IDictionary<string, JsonObject> w)
    {
        JsonSerializationBuilder jsb = new JsonSerializationBuilder(w);
        jsb.AddEntry(JsonKeyChangeDate, ChangeDate)
            .AddEntry(JsonKeyId, Id)
            .AddEntry(JsonKeyIspEnabled, IspEnabled)
            .AddEntry(JsonKeyListInternetServiceIds, ListInternetServiceIds)
            .AddEntry(JsonKeyListInternetServiceRegionIds, ListInternetServiceRegionIds)
            ;
    }

    public override void Read(IDictionary<string, JsonObject> r)
    {
        // Uses the same keys that Write emits; a null array from GetArray leaves the matching list
        // null instead of empty.
        JsonDeserializer jd = new JsonDeserializer(r);
        ChangeDate = jd.GetDateTime(JsonKeyChangeDate);
        Id = jd.GetInt(JsonKeyId);
        IspEnabled = jd.GetBool(JsonKeyIspEnabled);
        jd.GetArray(JsonKeyListInternetServiceIds, out int[] listInternetServiceIds);
        ListInternetServiceIds = listInternetServiceIds != null ? new List<int>(listInternetServiceIds) : null;
        jd.GetArray(JsonKeyListInternetServiceRegionIds, out byte[] listInternetServiceRegionIds);
        ListInternetServiceRegionIds = listInternetServiceRegionIds != null
            ? new List<byte>(listInternetServiceRegionIds)
            : null;
    }

    public bool
    AddInternetServiceId(int serviceId)
    {
        // The set and the list are both created on first use. A duplicate id returns false and
        // leaves the list unchanged.
        SetInternetServiceIds ??= new HashSet<int>();
        bool added = SetInternetServiceIds.Add(serviceId);
        if (added)
        {
            ListInternetServiceIds ??= new List<int>();
            ListInternetServiceIds.Add(serviceId);
        }
        return added;
    }
}
