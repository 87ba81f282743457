/*
 * Extends an HTTP waterfall connection metric with an SSL time in milliseconds, which is added to
 * the inherited load time and serialized after the base fields. The binary and JSON read and write
 * methods each call the base first and then append or consume one extra value. Readers must
 * therefore take fields in the same order writers produce them. The JSON array grows by one
 * element, which JsonSize reflects.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;

using MivoRia.Common.Core.IO;

using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[Serializable]
	public class SyntheticNodeConnectionHttpsWaterfallMetric : SyntheticNodeConnectionHttpWaterfallMetric
	{
		private int _sslTimeMSec = 0;

		public int SslTimeMSec
		{
			get { return _sslTimeMSec; }
			set { _sslTimeMSec = value; }
		}

		public override int LoadTimeMSec
		{
			// The inherited load time plus the SSL time, so a base of 120 ms with 30 ms of SSL
			// gives 150.
			get { return (base.LoadTimeMSec + _sslTimeMSec); }
		}

		public override int JsonSize
		{
			get
			{
				return (base.JsonSize + 1); // append SSL-TIME
			}
		}

		public SyntheticNodeConnectionHttpsWaterfallMetric()
        {
		}

		public SyntheticNodeConnectionHttpsWaterfallMetric(String name) : base(name, 0, null, 0)
        {
		}

		public SyntheticNodeConnectionHttpsWaterfallMetric(String name, byte connectionIndex) : base(name, connectionIndex, null, 0)
        {
		}

		public SyntheticNodeConnectionHttpsWaterfallMetric(String name, byte connectionIndex, IPAddress address, UInt16 port) : base(name, connectionIndex, address, port)
        {
		}

		public SyntheticNodeConnectionHttpsWaterfallMetric(SyntheticNodeConnectionHttpsWaterfallMetric copyFrom) : base(copyFrom)
        {
			this._sslTimeMSec = copyFrom._sslTimeMSec;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new(base.ToString());

			if(!IsError)
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", ssl-time={0:f3}", ((double) _sslTimeMSec) / 1000.0);

			return(stringBuilder.ToString());
		}

		public override object Clone()
		{
			return(new SyntheticNodeConnectionHttpsWaterfallMetric(this));
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// Written as a 4-byte int after the base fields, in the same position that
			// ReadNoEndOfRecord reads it back from.
			writer.Write(this._sslTimeMSec);
		}
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			this._sslTimeMSec = reader.ReadInt32();
		}

		public override void Write(out JsonObject writer)
		{
			base.Write(out writer);

			var array = writer.ArrayObject;

			array.Add(new JsonObject((long)this._sslTimeMSec));
		}

		public override void Read(JsonObject reader, ref int index)
		{
			base.Read(reader, ref index);

			var array = reader.ArrayObject;

			// Advancing index past the SSL element lets any later reader continue at the next
			// array slot.
			this._sslTimeMSec = (int)(array[index++].IntegerObject);
		}
	}
}
