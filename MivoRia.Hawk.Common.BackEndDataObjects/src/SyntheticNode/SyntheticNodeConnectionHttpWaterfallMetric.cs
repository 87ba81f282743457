/*
 * Records one network connection in an HTTP waterfall: its remote address and port, connection
 * index, byte count, and DNS and connect times, added to the fields kept by BaseWaterfallMetric.
 * Load time is computed from the two timings rather than stored. The copy constructor backs Clone.
 * Binary and JSON serialization each handle the base fields first, then this class's fields in one
 * fixed order (bytes, index, address, port, DNS time, connect time), so each reader must consume
 * exactly what its writer emits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// HTTP waterfall metrics for a connection
    /// </summary>
    [Serializable]
    public class SyntheticNodeConnectionHttpWaterfallMetric : BaseWaterfallMetric

    {

        /// <summary>
        /// Held as a byte, so the ConnectionIndex setter keeps only the low eight bits of its short
        /// value: setting 300 stores 44.
        /// </summary>
        private byte _connectionIndex;
        private ushort _port;
        private IPAddress _address;
        private int _connectionTimeMSec;
        private int _dnsTimeMSec;
        private long _countBytes;

        public IPAddress Address { get { return _address; } set { _address = value; } }
        public int ConnectionTimeMSec { get { return _connectionTimeMSec; } set { _connectionTimeMSec = value; } }
        public long CountBytes { get { return _countBytes; } set { _countBytes = value; } }
        public int DnsTimeMSec { get { return _dnsTimeMSec; } set { _dnsTimeMSec = value; } }
        /// <summary>
        /// Returns the raw name held by the base class, unlike the formatted Name getter below.
        /// </summary>
        public string HostName { get { return base.Name; } }
        public ushort Port { get { return _port; } set { _port = value; } }

        public override short ConnectionIndex { get { return (short)_connectionIndex; } set { _connectionIndex = (byte)value; } }
        public override string Name { get { System.Text.StringBuilder sb = new System.Text.StringBuilder(); if (_address != null) { if (base.Name != null) { sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Connection {0} - {1} ({2}:{3})", _connectionIndex, base.Name, _address, _port); } else { sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Connection {0} - ({1}:{2})", _connectionIndex, _address, _port); } } else { sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Connection {0} - {1}", _connectionIndex, base.Name); } return sb.ToString(); } set { base.Name = value; } }
        /// <summary>
        /// Sum of DNS and connect time, e.g. 20 + 35 = 55 ms; values passed to the setter are
        /// discarded.
        /// </summary>
        public override int LoadTimeMSec { get { return _dnsTimeMSec + _connectionTimeMSec; } set { } }

        /// <summary>
        /// Adds one slot for each of the six values that Write appends to the JSON array.
        /// </summary>
        public override int JsonSize { get { return base.JsonSize + 6; } }

        /// <summary>
        /// Each shorter constructor chains to the full one, leaving the address null and the port
        /// and index zero.
        /// </summary>
        public SyntheticNodeConnectionHttpWaterfallMetric() : this(null, 0, null, 0) { }
        public SyntheticNodeConnectionHttpWaterfallMetric(string name) : this(name, 0, null, 0) { }
        public SyntheticNodeConnectionHttpWaterfallMetric(string name, byte connectionIndex) : this(name, connectionIndex, null, 0) { }
        public SyntheticNodeConnectionHttpWaterfallMetric(string name, byte connectionIndex, IPAddress address, ushort port)
            : base(1, name, 0)
        {
            _connectionIndex = connectionIndex;
            _address = address;
            _port = port;
        }

        public SyntheticNodeConnectionHttpWaterfallMetric(SyntheticNodeConnectionHttpWaterfallMetric copyFrom)
            : base(copyFrom)
        {

            _address = copyFrom._address;
            _connectionIndex = copyFrom._connectionIndex;
            _connectionTimeMSec = copyFrom._connectionTimeMSec;
            _countBytes = copyFrom._countBytes;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _port = copyFrom._port;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
            // Error results omit the timings. Milliseconds are printed as seconds to three places,
            // so 1500 becomes 1.500.
            if (!IsError) { sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", bytes={0}, dns-time={1:f3}, connection-time={2:f3}", _countBytes, _dnsTimeMSec / 1000d, _connectionTimeMSec / 1000d); }
            return sb.ToString();
        }

        public override object Clone()
        {
            return new SyntheticNodeConnectionHttpWaterfallMetric(this);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(_countBytes);
            writer.Write(_connectionIndex);
            // The address is written as its raw bytes (4 for IPv4, 16 for IPv6), or as null when
            // no address is set.
            BinaryFileUtility.WriteVarBinary1(writer, _address?.GetAddressBytes(), null);
            writer.Write(_port);
            writer.Write(_dnsTimeMSec);
            writer.Write(_connectionTimeMSec);
        }
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            _countBytes = reader.ReadInt64();
            _connectionIndex = reader.ReadByte();
            byte[] addressBytes = null;
            BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
            // Null bytes from the reader map back to a null address, which mirrors the write.
            _address = addressBytes != null ? new IPAddress(addressBytes) : null;
            _port = reader.ReadUInt16();
            _dnsTimeMSec = reader.ReadInt32();
            _connectionTimeMSec = reader.ReadInt32();
        }
        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);
            IList<JsonObject> a = writer.ArrayObject;
            a.Add(new JsonObject(_countBytes));
            a.Add(new JsonObject((long)_connectionIndex));
            // The address goes out as a hex string of its bytes, or as null; Read treats null or
            // empty as no address.
            a.Add(new JsonObject(_address != null ? StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes()) : null));
            a.Add(new JsonObject((long)_port));
            a.Add(new JsonObject((long)_dnsTimeMSec));
            a.Add(new JsonObject((long)_connectionTimeMSec));
        }
        public override void Read(JsonObject reader, ref int index)
        {
            base.Read(reader, ref index);
            IList<JsonObject> a = reader.ArrayObject;
            // Each read moves the shared index forward by one, so the index ends just past this
            // class's six entries for any caller that reads on.
            _countBytes = a[index++].IntegerObject;
            // These narrowing casts do not check range; they trust that the values fit, as Write
            // produced them.
            _connectionIndex = (byte)a[index++].IntegerObject;
            string addressString = a[index++].StringObject;
            _address = addressString != null && 0 < addressString.Length ? new IPAddress(StringUtility.ConvertHexStringToByteArray(addressString)) : null;
            _port = (ushort)a[index++].IntegerObject;
            _dnsTimeMSec = (int)a[index++].IntegerObject;
            _connectionTimeMSec = (int)a[index++].IntegerObject;
        }
    }
}
