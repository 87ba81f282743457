namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
#region Using Directives

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;

#endregion Using Directives

/// <summary>
/// Metric class containing the waterfall proiling data.
/// </summary>
[DataContract]
[KnownType(typeof(SyntheticNodeConnectionHttpsWaterfallMetric))]
public class SyntheticNodeConnectionHttpWaterfallMetric : MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric
{
#region Private Fields

private byte _connectionIndex;
private ushort _port;
private System.Net.IPAddress _address;
private int _connectionTimeMSec;
private int _dnsTimeMSec;
private long _countBytes;

#endregion Private Fields

#region Public Properties

/// <summary>
/// Address has no DataMember attribute, so DataContract serialization leaves it out. Only the
/// binary and JSON formats carry it.
/// </summary>
public System.Net.IPAddress Address
{
get { return _address; }
set { _address = value; }
}

/// <summary>
/// Gets/Sets the connection time.
/// </summary>
[DataMember]
public int ConnectionTimeMSec
{
get { return _connectionTimeMSec; }
set { _connectionTimeMSec = value; }
}

/// <summary>
/// Gets/Sets the count of bytes.
/// </summary>
[DataMember]
public long CountBytes
{
get { return _countBytes; }
set { _countBytes = value; }
}

/// <summary>
/// Gets/Sets the DNS resolution time.
/// </summary>
[DataMember]
public int DnsTimeMSec
{
get { return _dnsTimeMSec; }
set { _dnsTimeMSec = value; }
}

/// <summary>
/// Returns the hostname that was used to create the waterfall.
/// </summary>
public string HostName
{
// This returns the stored name as set. Name, by contrast, returns the formatted connection label.
get { return base.Name; }
}

/// <summary>
/// Gets/Sets the port associated with this object.
/// </summary>
[DataMember]
public ushort Port
{
get { return _port; }
set { _port = value; }
}

public override short ConnectionIndex
    {
        get { return _connectionIndex; }
        // The short value is narrowed to a byte. In an unchecked context, 300 becomes 44 and -1
        // becomes 255.
        set { _connectionIndex = (byte) value; }
    }

    public override string Name
    {
        get
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (this._address != null)
            {
                if (base.Name != null)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "Connection {0} - {1} ({2}:{3})", this._connectionIndex, base.Name, this._address, this._port);
                else
                    sb.AppendFormat(CultureInfo.InvariantCulture, "Connection {0} - ({1}:{2})", this._connectionIndex, this._address, this._port);
            }
            else
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "Connection {0} - {1}", this._connectionIndex, base.Name);
            }

            return sb.ToString();
        }
        set { base.Name = value; }
    }

    /// <summary>
    /// Gets/Sets the total LoadTime based on the time summed up by all steps.
    /// </summary>
    override public int LoadTimeMSec
    {
        // Load time is always DNS plus connect time. For example, 20 + 30 gives 50. Assignments
        // are ignored so the value cannot drift from its parts.
        get { return _dnsTimeMSec + _connectionTimeMSec; }
        set { }
    }

    public override int JsonSize
    {
        // This counts six more JSON entries than the base, one for each value Write appends.
        get { return base.JsonSize + 6; }
    }

#endregion Public Properties

#region Public Constructors

/// <summary>
/// Constructor for this class.
/// </summary>
public SyntheticNodeConnectionHttpWaterfallMetric() : this(null, 0, null, 0)
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
public SyntheticNodeConnectionHttpWaterfallMetric(string name) : this(name, 0, null, 0)
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
/// <param name="connectionIndex"></param>
public SyntheticNodeConnectionHttpWaterfallMetric(string name, byte connectionIndex) : this(name, connectionIndex, null, 0)
{
}

/// <summary>
/// Constructor for this class.
/// </summary>
/// <param name="name"> Name of element. </param>
/// <param name="connectionIndex"></param>
/// <param name="address"></param>
/// <param name="port"></param>
public SyntheticNodeConnectionHttpWaterfallMetric(string name, byte connectionIndex, System.Net.IPAddress address, ushort port) : base(1, name, 0)
{
this._connectionIndex = connectionIndex;
this._address = address;
this._port = port;
}

/// <summary>
/// Copy constructor for this class.
/// </summary>
/// <param name="copyFrom"> Element to copy from. </param>
public SyntheticNodeConnectionHttpWaterfallMetric(SyntheticNodeConnectionHttpWaterfallMetric copyFrom) : base(copyFrom)
{
this._address = copyFrom._address;
this._connectionIndex = copyFrom._connectionIndex;
this._connectionTimeMSec = copyFrom._connectionTimeMSec;
this._countBytes = copyFrom._countBytes;
this._dnsTimeMSec = copyFrom._dnsTimeMSec;
this._port = copyFrom._port;
}

#endregion Public Constructors

#region Public Methods

/// <summary>
/// A string representation of this object.
/// </summary>
/// <returns> String representation. </returns>
public override string ToString()
{
// Errored results omit bytes and timings.
System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

if (this.IsError == false)
{
    sb.AppendFormat
    (
        CultureInfo.InvariantCulture
        , ", bytes={0}, dns-time={1:f3}, connection-time={2:f3}"
        , this._countBytes
        , this._dnsTimeMSec / 1000.0
        , this._connectionTimeMSec / 1000.0
    );
}

return sb.ToString();
}

/// <summary>
/// Clone this object.
/// </summary>
/// <returns> Cloned object. </returns>
public override object Clone()
{
return new SyntheticNodeConnectionHttpWaterfallMetric(this);
}

/// <summary>
/// Writes the structure to binary writer without the end of record information.
/// </summary>
/// <param name="writer"> Writer object. </param>
public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
{
base.WriteNoEndOfRecord(writer);

// This field order is the binary format. ReadNoEndOfRecord reads in the same order, and the SSL
// subclass appends its field after these.
writer.Write(this._countBytes);
writer.Write(this._connectionIndex);

// The address is written as variable-length raw bytes, 4 for IPv4 and 16 for IPv6, or as null when
// there is no address.
MivoRia.Common.Core.IO.BinaryFileUtility.WriteVarBinary1(writer, (this._address != null ? this._address.GetAddressBytes() : null));
writer.Write(this._port);

writer.Write(this._dnsTimeMSec);
writer.Write(this._connectionTimeMSec);
}

/// <summary>
/// Reads the structure from binary reader without the end of record information.
/// </summary>
/// <param name="reader"> Reader object. </param>
public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
{
base.ReadNoEndOfRecord(reader);

this._countBytes = reader.ReadInt64();
this._connectionIndex = reader.ReadByte();

byte[] addrBytes = null;
MivoRia.Common.Core.IO.BinaryFileUtility.ReadVarBinary1(reader, ref addrBytes, true);

// With no bytes read, the address stays null, mirroring the write side.
this._address = (addrBytes != null ? new System.Net.IPAddress(addrBytes) : null);
this._port = reader.ReadUInt16();

this._dnsTimeMSec = reader.ReadInt32();
this._connectionTimeMSec = reader.ReadInt32();
}

/// <summary>
/// Write all data in json format.
/// </summary>
/// <param name="writer"> The writer object. </param>
public override void Write(out JsonObject writer)
{
base.Write(out writer);
IList<JsonObject> o = writer.ArrayObject;
o.Add(new JsonObject(this._countBytes));
o.Add(new JsonObject((long) this._connectionIndex));
// The address is stored as a hex string of its bytes, or as null when it is absent.
o.Add(new JsonObject(this._address != null ? StringUtility.ConvertByteArrayToHexString(this._address.GetAddressBytes()) : null));
o.Add(new JsonObject((long) this._port));
o.Add(new JsonObject((long) this._dnsTimeMSec));
o.Add(new JsonObject((long) this._connectionTimeMSec));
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

this._countBytes = o[index++].IntegerObject;

// The casts narrow values. Out-of-range integers wrap in an unchecked context.
this._connectionIndex = (byte) o[index++].IntegerObject;
string s = o[index++].StringObject;
// A null string and an empty string both give a null address.
this._address = (s != null && s.Length > 0 ? new System.Net.IPAddress(StringUtility.ConvertHexStringToByteArray(s)) : null);
this._port = (ushort) o[index++].IntegerObject;

this._dnsTimeMSec = (int) o[index++].IntegerObject;
this._connectionTimeMSec = (int) o[index++].IntegerObject;
}

#endregion Public Methods
}
}
