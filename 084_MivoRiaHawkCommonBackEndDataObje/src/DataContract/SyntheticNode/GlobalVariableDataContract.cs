/*
 * Exposes one GlobalVariableData through byte-keyed members 1 to 8 so it can be serialized by the
 * data-contract layer and nested as an element of the division-level variable list. Every property
 * reads and writes straight through to the backing object, so the wrapper holds no state of its
 * own besides that reference. DoRead fills the backing object from the key-indexed dictionary, and
 * DoWrite emits the same keys. The base Read marks the object as read via data contract before
 * DoRead and runs any post-read hook afterwards. Equality is defined field by field against either
 * another wrapper or a bare data object.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;



namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode;


[CPDataContract(CPObjectId.SyntheticNodeConfigGlobalVariableDataContract)]
public class GlobalVariableDataContract : DataContractAdapter<GlobalVariableData>, 
                                          IRandomize,
                                          IEquatable<GlobalVariableDataContract>,
                                          IEquatable<GlobalVariableData>
{
    #region Byte Keys

    /// <summary>
    /// Each key must match in three places: the CPMember attribute, DoRead and DoWrite. Changing a
    /// number breaks reading of dictionaries written with the old numbering.
    /// </summary>
    private const byte ByteKeyId                    = 1;
    private const byte ByteKeyKeyName               = 2;
    private const byte ByteKeyValue                 = 3;
    private const byte ByteKeyChangeDate            = 4;
    private const byte ByteKeyCreateDate            = 5;
    private const byte ByteKeyIsInstantaneous       = 6;
    private const byte ByteKeyMachineId             = 7;
    private const byte ByteKeySyntheticPopulationId = 8;

    #endregion



    #region Data Passthrough Properties

    [CPMember(ByteKeyId)]
    public         long       Id
    {
        get { return _data.Id; }
        set { _data.Id = value; }
    }

    [CPMember(ByteKeyKeyName, Max = 32)]
    public string KeyName
    {
        get { return _data.KeyName; }
        set { _data.KeyName = value; }
    }

    [CPMember(ByteKeyValue, Max = 1024)]
    public string Value
    {
        get { return _data.Value; }
        set { _data.Value = value; }
    }
    [CPMember(ByteKeyChangeDate)]
    public DateTime? ChangeDateUtc
    {
        get { return _data.ChangeDateUtc; }
        set { _data.ChangeDateUtc = value; }
    }
    [CPMember(ByteKeyCreateDate)]
    public DateTime? CreateDateUtc
    {
        get { return _data.CreateDateUtc; }
        set { _data.CreateDateUtc = value; }
    }
    [CPMember(ByteKeyIsInstantaneous)]
    public bool IsInstantaneous
    {
        get { return _data.IsInstantaneous; }
        set { _data.IsInstantaneous = value; }
    }
    [CPMember(ByteKeyMachineId)]
    public int? MachineId
    {
        get { return _data.MachineId; }
        set { _data.MachineId = value; }
    }
    [CPMember(ByteKeySyntheticPopulationId)]
    public short? SyntheticPopulationId
    {
        get { return _data.SyntheticPopulationId; }
        set { _data.SyntheticPopulationId = value; }
    }

    public override int DictionaryCapacity => 17;
    #endregion



    #region Constructors

    /// <summary>
    /// Constructor used to transform the given data (and it's JsonSerialization) into getters and setters backed up by that given data.
    /// </summary>
    /// <param name="data">The data to modify</param>
    public GlobalVariableDataContract(GlobalVariableData data) : base(data)
    { }

    /// <summary>
    /// Default constructor. The Data object will be initialized to a default (empty) one.
    /// </summary>
    public GlobalVariableDataContract() : base(new GlobalVariableData())
    { }

    #endregion
    #region IEquatable Implementation

    /// <summary>
    /// Delegates to the data overload, so comparing two wrappers and comparing a wrapper with a
    /// bare data object give the same answer.
    /// </summary>
    public bool Equals(GlobalVariableDataContract other)
    { 
        // We just use the internal Data logic. 
        return Equals(other._data);
    }

    /// <summary>
    /// CreateDateUtc is not part of the comparison, so two variables that differ only in creation
    /// date count as equal. SyntheticPopulationId is compared after conversion on both sides. If
    /// both are null the result is true; with 7 against null the result is false; with 7 against 7,
    /// 7 == 7 gives true.
    /// </summary>
    public bool Equals(GlobalVariableData other)
    {
        return _data.Id                                        == other.Id
            && _data.KeyName                                   == other.KeyName
            && _data.Value                                     == other.Value
            && _data.ChangeDateUtc                             == other.ChangeDateUtc
            && _data.IsInstantaneous                           == other.IsInstantaneous
            && _data.MachineId                                 == other.MachineId
            && _data.SyntheticPopulationId?.ToInt32Nullable() == other.SyntheticPopulationId?.ToInt32Nullable();

    }

    #endregion



    #region IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters) => _data.Randomize(parameters);

    #endregion



    #region DataContract

    /// <summary>
    /// Fields are read by key, not by position, so the order of these assignments has no effect on
    /// the result. The date, machine and population fields use the nullable getters, which keeps
    /// absent values as null instead of a default.
    /// </summary>
    protected override void DoRead(IDictionary<byte, JsonObject> reader)
    {
        JsonByteDeserializer jsonByteDeserializer = new(reader);

        _data.Id         = jsonByteDeserializer.GetLong(ByteKeyId);
        _data.KeyName    = jsonByteDeserializer.GetString(ByteKeyKeyName);
        _data.Value      = jsonByteDeserializer.GetString(ByteKeyValue);
        _data.ChangeDateUtc        = jsonByteDeserializer.GetDateTimeNullable(ByteKeyChangeDate);
        _data.CreateDateUtc      = jsonByteDeserializer.GetDateTimeNullable(ByteKeyCreateDate);
        _data.IsInstantaneous    = jsonByteDeserializer.GetBool(ByteKeyIsInstantaneous);
        _data.MachineId          = jsonByteDeserializer.GetIntNullable(ByteKeyMachineId);
        _data.SyntheticPopulationId = jsonByteDeserializer.GetShortNullable(ByteKeySyntheticPopulationId);

    }

    /// <summary>
    /// Writes exactly the keys that DoRead consumes. A property added to the class must be added to
    /// both methods and given its own CPMember key, or it will not round-trip.
    /// </summary>
    protected override void DoWrite(IDictionary<byte, JsonObject> writer)
    {
        JsonSerializationByteBuilder jsonByteBuilder = new(writer);

        jsonByteBuilder
            .AddEntry(ByteKeyId,        _data.Id)
            .AddEntry(ByteKeyKeyName,   _data.KeyName)
            .AddEntry(ByteKeyValue,     _data.Value)
            .AddEntry(ByteKeyChangeDate,      _data.ChangeDateUtc)
            .AddEntry(ByteKeyCreateDate,    _data.CreateDateUtc)
            .AddEntry(ByteKeyIsInstantaneous, _data.IsInstantaneous)
            .AddEntry(ByteKeyMachineId,       _data.MachineId)
            .AddEntry(ByteKeySyntheticPopulationId, _data.SyntheticPopulationId);
    }

    #endregion
}
