/*
 * Wraps a DivisionGlobalVariableData so its division id, change date and keyed variable dictionary
 * travel through the byte-keyed data-contract serializer. The dictionary is exposed as a list of
 * GlobalVariableDataContract wrappers. The list is rebuilt on every get, and on set it is turned
 * back into a dictionary keyed by each variable's KeyName. The base Read and Write call DoRead and
 * DoWrite, which map the three fields to keys 1 to 3. On read, the variables go through the
 * GlobalVariables setter so the dictionary is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;



namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode;


[CPDataContract(CPObjectId.SyntheticNodeConfigDivisionGlobalVariableDataContract)]
public class DivisionGlobalVariableDataContract : DataContractAdapter<DivisionGlobalVariableData>,
                                                  IRandomize,
                                                  IEquatable<DivisionGlobalVariableDataContract>,
                                                  IEquatable<DivisionGlobalVariableData>
{
    #region Byte Keys

    /// <summary>
    /// These numbers are the keys written into the serialized dictionary, so renumbering them makes
    /// previously written data land in the wrong fields.
    /// </summary>
    private const byte ByteKeyDivisionId      = 1;
    private const byte ByteKeyChangeDateUtc   = 2;
    private const byte ByteKeyGlobalVariables = 3;

    #endregion



    #region Data Passthrough Properties

    [CPMember(ByteKeyDivisionId)]
    public     int      DivisionId
    {
        get { return _data.DivisionId; }
        set { _data.DivisionId = value; }
    }
    [CPMember(ByteKeyChangeDateUtc)]
    public DateTime  ChangeDateUtc
    {
        get { return _data.ChangeDateUtc; }
        set { _data.ChangeDateUtc = value; }
    }
    [CPMember(ByteKeyGlobalVariables)]
    public List<GlobalVariableDataContract>  GlobalVariables
    {
        // Each get returns a new list, and it is null when Data is null. Adding or removing items
        // does not touch _data; assign the list back to apply such changes. The wrappers share the
        // underlying variable objects, so editing an element's properties does change _data.
        get { return ConvertGlobalVariables(_data)?.ToList();}
        // ToDictionary throws on two variables with the same KeyName or on a null KeyName.
        // Assigning null sets Data to null.
        set { _data.Data  = value?.ToDictionary(g => g.Data.KeyName, g => g.Data); }
    }

    public override int DictionaryCapacity => 5;
    #endregion



    #region Constructors

    /// <summary>
    /// Constructor used to transform the given data (and it's JsonSerialization) into getters and setters backed up by that given data.
    /// </summary>
    /// <param name="data">The data to modify</param>
    public DivisionGlobalVariableDataContract(DivisionGlobalVariableData data) : base(data) {}

    /// <summary>
    /// Default constructor. The Data object will be initialized to a default (empty) one.
    /// </summary>
    public DivisionGlobalVariableDataContract() : base(new DivisionGlobalVariableData()) { }

    #endregion
    
    private static IEnumerable<GlobalVariableDataContract> ConvertGlobalVariables(DivisionGlobalVariableData data)
    {
        // Lazy: every enumeration creates fresh wrappers around the same variable objects. The
        // result is null, not empty, when the dictionary is null.
        return data.Data?.Values.Select(g => new GlobalVariableDataContract(g));
    }


    #region IEquatable

    public bool Equals(DivisionGlobalVariableDataContract other)
    {
        // We just use the internal Data logic.
        return Equals(other._data);
    }

    /// <summary>
    /// SequenceEqual uses the default comparer, which calls GlobalVariableDataContract.Equals for
    /// each pair. Variables are therefore matched field by field in dictionary order, so {a, b}
    /// against {b, a} gives false.
    /// </summary>
    public bool Equals(DivisionGlobalVariableData other)
    {
        // Variable comparison depends on dictionary enumeration order; two null dictionaries
        // compare equal.
        return _data.DivisionId        == other.DivisionId 
            && _data.ChangeDateUtc     == other.ChangeDateUtc
            && (_data.Data == null
                ? other.Data == null
                : other.Data != null && ConvertGlobalVariables(_data).SequenceEqual(ConvertGlobalVariables(other)));
    }

    #endregion



    #region IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters) => _data.Randomize(parameters);

    #endregion



    #region DataContract

    protected override void DoRead(IDictionary<byte, JsonObject> reader)
    {
        JsonByteDeserializer jsonByteDeserializer           = new(reader);

        _data.DivisionId = jsonByteDeserializer.GetInt(ByteKeyDivisionId);
        _data.ChangeDateUtc = jsonByteDeserializer.GetDateTime(ByteKeyChangeDateUtc);
        // The list is assigned through the GlobalVariables setter rather than stored directly, so
        // it is re-keyed by KeyName and duplicate names in the payload throw here.
        jsonByteDeserializer.GetListWithObjects<GlobalVariableDataContract>(ByteKeyGlobalVariables, out var globalVariables, null, null, true);
        GlobalVariables = globalVariables;
    }

    protected override void DoWrite(IDictionary<byte, JsonObject> writer)
    {
        JsonSerializationByteBuilder jsonByteBuilder = new(writer);

        // The GlobalVariables getter wraps each variable, so every entry is serialized with
        // GlobalVariableDataContract's own byte keys.
        jsonByteBuilder
            .AddEntry(ByteKeyDivisionId, _data.DivisionId)
            .AddEntry(ByteKeyChangeDateUtc, _data.ChangeDateUtc)
            .AddEntry(ByteKeyGlobalVariables, GlobalVariables);

    }

    #endregion
}
