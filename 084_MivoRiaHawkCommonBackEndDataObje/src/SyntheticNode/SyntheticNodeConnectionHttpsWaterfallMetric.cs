namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
#region Using Directives

using MivoRia.Common.Core.IO;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

#endregion Using Directives

/// <summary>
/// Metric class containing the waterfall proiling data.
/// </summary>
[DataContract]
public class SyntheticNodeConnectionHttpsWaterfallMetric : SyntheticNodeConnectionHttpWaterfallMetric
{
#region Private Fields

private int _sslTimeMSec;

#endregion Private Fields

#region Public Properties

/// <summary>
/// Gets/Sets the SSL connection time.
/// </summary>
[DataMember]
public int SslTimeMSec
{
get { return _sslTimeMSec; }
set { _sslTimeMSec = value; }
}

public override int LoadTimeMSec
    {
        // The SSL handshake time is added on top of the base DNS plus connect time. For example,
        // 20 ms DNS, 30 ms connect and 50 ms SSL gives 100. The inherited setter still ignores
        // assignments, so this value is always derived.
        get { return base.LoadTimeMSec + _sslTimeMSec; }
    }

    public override int JsonSize
    {
        // This counts one more JSON entry than the base, for the SSL time that Write appends.
        get { return base.JsonSize + 1; }
    }

#endregion Public Properties

#region Public Constructors

/// <summary>
/// Constructor for this class.
/// </summary>
public SyntheticNodeConnectionHttpsWaterfallMetric()
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
public SyntheticNodeConnectionHttpsWaterfallMetric(string name)
: base(name)
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
/// <param name="connectionIndex"></param>
public SyntheticNodeConnectionHttpsWaterfallMetric(string name, byte connectionIndex)
: base(name, connectionIndex)
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
/// <param name="connectionIndex"></param>
/// <param name="address"></param>
/// <param name="port"></param>
public SyntheticNodeConnectionHttpsWaterfallMetric(string name, byte connectionIndex, System.Net.IPAddress address, ushort port)
: base(name, connectionIndex, address, port)
{
}

/// <summary>
/// Copy constructor for this class.
/// </summary>
/// <param name="copyFrom"> Element to copy from. </param>
public SyntheticNodeConnectionHttpsWaterfallMetric(SyntheticNodeConnectionHttpsWaterfallMetric copyFrom)
: base(copyFrom)
{
// The base copy constructor copies the shared fields. Only the SSL time is specific to this class.
this._sslTimeMSec = copyFrom._sslTimeMSec;
}

#endregion Public Constructors

#region Public Methods

/// <summary>
/// A string representation of this object.
/// </summary>
/// <returns> String representation. </returns>
public override string ToString()
{
System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

// Errored results omit the SSL time, matching how the base leaves out its timings.
if (this.IsError == false)
    sb.AppendFormat(CultureInfo.InvariantCulture, ", ssl-time={0:f3}", this._sslTimeMSec / 1000.0);

return sb.ToString();
}

/// <summary>
/// Clone this object.
/// </summary>
/// <returns> Cloned object. </returns>
public override object Clone()
{
return new SyntheticNodeConnectionHttpsWaterfallMetric(this);
}

/// <summary>
/// Writes the structure to binary writer without the end of record information.
/// </summary>
/// <param name="writer"> Writer object. </param>
public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
{
base.WriteNoEndOfRecord(writer);
// The SSL time follows every base field in the binary record. ReadNoEndOfRecord must read it at
// the same position.
writer.Write(this._sslTimeMSec);
}

/// <summary>
/// Reads the structure from binary reader without the end of record information.
/// </summary>
/// <param name="reader"> Reader object. </param>
public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
{
base.ReadNoEndOfRecord(reader);
// The base fields must be read first so the reader sits exactly at the SSL time.
this._sslTimeMSec = reader.ReadInt32();
}

/// <summary>
/// Write all data in json format.
/// </summary>
/// <param name="writer"> The writer object. </param>
public override void Write(out JsonObject writer)
{
base.Write(out writer);
IList<JsonObject> o = writer.ArrayObject;
// This entry comes after the six base entries. Read expects it at that index and advances the
// index past it.
o.Add(new JsonObject((long) this._sslTimeMSec));
}

/// <summary>
/// Reads the elements back from the given json.
/// </summary>
/// <param name="reader"> The reader object. </param>
/// <param name="index"> Index pointer. </param>
public override void Read(JsonObject reader, ref int index)
{
base.Read(reader, ref index);
IList<JsonObject> o = reader.ArrayObject;
// The JSON integer is narrowed to int. Values outside the int range wrap in an unchecked context.
this._sslTimeMSec = (int) o[index++].IntegerObject;
}

#endregion Public Methods
}
}
