using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

#pragma warning disable SA1009 // Closing parenthesis should be preceded by a space.  Conflicts with mono style

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// One websocket message as recorded during a test run. Binary and JSON layouts depend on
    /// Version, so fields added in later versions are only read or written when Version is high
    /// enough.
    /// </summary>
    [Serializable]
    [DataContract]
	public class WebSocketDataItem : BaseVersionedData, ICloneable, IComparable<WebSocketDataItem>, IEquatable<WebSocketDataItem>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
	{
        #region constants

        /// <summary>
        /// The numeric values are stored as a byte in binary and as an integer in JSON, so existing
        /// values must not be renumbered.
        /// </summary>
        public enum TransferType
        {
            Send=0,
            Receive=1,
            Ping=2,
            Pong=3,
            OutgoingPing=Ping,
            IncomingPong=Pong,
        }

        /// <summary>
        /// Raising this changes what new items write; readers still accept older versions through
        /// the Version checks.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string RandomizeVersionKey = "WebSocketDataItem.Version";
        public const string RandomizeHeaderBytesKey = "WebSocketDataItem.HeaderBytes";
        public const string RandomizeStartTimeMSecKey = "WebSocketDataItem.StartTimeMSec";
        public const string RandomizeTransferBytesKey = "WebSocketDataItem.TransferBytes";
        public const string RandomizeTransferTimeMSecKey = "WebSocketDataItem.TransferTimeMSec";
        public const string RandomizeTransferTypeKey = "WebSocketDataItem.TransferType";

        private const string ThisClass = "WebSocketDataItem";
        /// <summary>
        /// Version, start time, type, transfer time and transfer bytes.
        /// </summary>
        private const int JsonSizeV1 = 5;         // assumes CurrentVersion is v1
        /// <summary>
        /// Adds the header byte count written after the V1 fields.
        /// </summary>
        private const int JsonSizeV2 = 5 + 1;     // V1 + Header Bytes

        #endregion

        #region fields

        private int _startTimeMSec;         // milliseconds from test start
        private int _transferBytes;         // size of transfer
        private int _transferTimeMSec;      // milliseconds of transfer
        private TransferType _transferType;      // type of transfer

        // added in V2
        private ushort _headerBytes;        // size of header transferred calculated via IWs without a payload

        // not serialized options
        private string _transferData;        // unserialized optional string of data.
        /// <summary>
        /// Neither this nor TransferData is serialized, copied, cleared or compared, so both are
        /// lost on Clone, Read and Write.
        /// </summary>
        private byte[] _transferDataBinary;  // unserialized optional bytes of data.

        #endregion

        #region properties

        [DataMember]
        public ushort HeaderBytes
		{
			get { return _headerBytes; }
			set { _headerBytes = value; }
		}

        /// <summary>
        /// Time this item happened from start of test in milliseconds.
        /// </summary>
        [DataMember]
        public int StartTimeMSec
        {
            get { return _startTimeMSec; }
            set { _startTimeMSec = value; }
        }

        /// <summary>
        /// Sum of bytes moved for this transfer item, both header and payload.
        /// For websockets, typically a message send is one websocket message from the client
        /// to the server (or vice versa). This would carry the size of that single message including
        /// both the websocket message "header" (two bytes default) of extra meta data plus the payload size
        /// of the actual message itself.
        /// </summary>
        public int TotalBytes
		{
			// Computed in int, so a header of 2 and a payload of 100 give 102.
			get { return _headerBytes + _transferBytes; }
		}
        
		/// <summary>
		/// Bytes of payload moved for this transfer item.
		/// For our purposes, this does not count websocket headers or meta-data.
		/// </summary>
        [DataMember]
		public int TransferBytes
		{
			get { return _transferBytes; }
			set { _transferBytes = value; }
		}

		/// <summary>
		/// Milliseconds to do this transfer
		/// </summary>
        [DataMember]
		public int TransferTimeMSec
		{
			get { return _transferTimeMSec; }
			set { _transferTimeMSec = value; }
		}

        /// <summary>
        /// Like TransferTimeMSec, but normalized.
        /// </summary>
        public int TransferTimeMSecNormalized
        {
            // Only this normalized value goes to text output; binary and JSON keep the raw
            // milliseconds.
            get { return BaseWaterfallMetric.GetNormalizedMSec(_transferTimeMSec); }
        }


        /// <summary>
        /// Type of transfer over websocket interface
        /// </summary>
        [DataMember]
        public TransferType TransferTypeValue
		{
			get { return _transferType; }
			set { _transferType = value; }
		}

        /// <summary>
        /// Optionally capture transfer data, typically used for client emulator
        /// sending websocket messages and capturing what they received back from the websocket server.
        /// </summary>
        public string TransferData
        {
            get { return _transferData; }
            set { _transferData = value; }
        }

        /// <summary>
        /// Optionally capture transfer data, typically used for client emulator
        /// sending websocket messages and capturing what they received back from the websocket server.
        /// </summary>
        public byte[] TransferDataBinary
        {
            get { return _transferDataBinary; }
            set { _transferDataBinary = value; }
        }

        #endregion

        #region abstract redirect

        /// <summary>
        /// Get Current version in this version of assembly.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// JSON representation for a specific item, and also the total JSON size if there are a fixed number of items within a JSON object.
        /// </summary>
        public virtual int JsonSize
        {
            // Depends on Version, which the JSON reader sets before using this, so the second size
            // check uses the version read from the array.
            get { return (Version <= 1 ? JsonSizeV1 : JsonSizeV2); }
        }

	    #endregion

        #region public methods

		/// <summary>
		/// Create an empty websocket item.
		/// </summary>
		public WebSocketDataItem() { }

		/// <summary>
		/// Create a websocket item.
		/// </summary>
        public WebSocketDataItem ( int startTimeMSec, int transferTimeMSec, int transferBytes = 0, TransferType transferType = TransferType.Send, ushort headerBytes = 0 )
		{
			// Version is left to the base class default here.
			_headerBytes = headerBytes;
			_startTimeMSec = startTimeMSec;
			_transferTimeMSec = transferTimeMSec;
			_transferBytes = transferBytes;
			_transferType = transferType;
		}

		/// <summary>
		/// This is an alternate copy constructor
		/// </summary>
		/// <param name="copyFrom"></param>
        public WebSocketDataItem ( WebSocketDataItem copyFrom )
			: base ( copyFrom )
		{
			// Only the serialized fields are copied; the optional transfer data stays null in the
			// copy.
			_headerBytes = copyFrom._headerBytes;
			_startTimeMSec = copyFrom._startTimeMSec;
			_transferTimeMSec = copyFrom._transferTimeMSec;
			_transferBytes = copyFrom._transferBytes;
			_transferType = copyFrom._transferType;
        }

	    /// <summary>
		/// This returns the parameters used by this instance, given a version.
		/// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters ( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
 			// Lets test data be generated for older layouts by adjusting the parameters for the
 			// requested version.
 			return RandomizeUtility.GetVersionParameters ( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }

        /// <summary>
        /// Randomize uses these as defaults when the caller's dictionary has no entry for the key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeHeaderBytes = new RandomizeParameter(RandomizeHeaderBytesKey, 0L, 1000L);
        private static readonly RandomizeParameter RandomizeStartTimeMSec = new RandomizeParameter(RandomizeStartTimeMSecKey, 0L, 10000L);
        private static readonly RandomizeParameter RandomizeTransferBytes = new RandomizeParameter(RandomizeTransferBytesKey, 100L, 10000L);
        /// <summary>
        /// The lower bound is 1 so a randomized item can be told apart from a cleared one.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransferTimeMSec = new RandomizeParameter(RandomizeTransferTimeMSecKey, 1L, 5000L); // Don't allow zero since that just lets through non-randomized data.
        /// <summary>
        /// Only Send and Receive are produced; Ping and Pong never come out of Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransferType = new RandomizeParameter(RandomizeTransferTypeKey, (long)TransferType.Send, (long)TransferType.Receive);

        /// <summary>
        /// Get the header for a CSV file.
        /// </summary>
        [SuppressMessage ( "Microsoft.Design", "CA1024" )]
        public static string GetCsvHeader ()
		{
            // Column order must match Write(TextFile): start, type, transfer time, header bytes,
            // transfer bytes.
            return "start-time,type,xfr-time,hdr-bytes,xfr-bytes\r\n";
		}

        /// <summary>
        /// Clear all values
        /// </summary>
        public void Clear ()
		{
			// all fields on or before the base number must be cleared.
			_headerBytes = 0;
			// Resets to the same values as a new instance, except Version, which Clear leaves
			// alone.
			_startTimeMSec = 0;
			_transferBytes = 0;
			_transferTimeMSec = 0;
			_transferType = TransferType.Send;
		}

        /// <summary>
        /// Orders by start time, then by transfer time; type and sizes are ignored, so items can
        /// compare as 0 without being equal.
        /// </summary>
        public int CompareTo ( WebSocketDataItem other )
        {
            int compare = _startTimeMSec.CompareTo ( other._startTimeMSec );
            if ( compare == 0 )
            {
                compare = _transferTimeMSec.CompareTo ( other._transferTimeMSec );
            }

            return compare;
        }

        /// <summary>
        /// read data from a binary file
        /// </summary>
        /// <param name="reader"></param>
        public override void Read ( BinaryReader reader )
        {
            // field(s) in base class
            base.Read ( reader );

            // data for this class
            _startTimeMSec = reader.ReadInt32();
            // The type is stored as a single byte; the order of these reads must match Write
            // exactly.
            _transferType = (TransferType)reader.ReadByte();
            _transferTimeMSec = reader.ReadInt32();
            _transferBytes = reader.ReadInt32();

            // 2016-04-26 -- Added in V2.
            byte version = Version;
            // Reset first so a V1 record does not keep a header count from a previous read into
            // this instance.
            _headerBytes = 0;
            // Relies on base.Read having already set Version from the stream.
            if ( version > 1 )
            {
                // 2016-09-02 -- Changed to uint16 in v2.
                _headerBytes = reader.ReadUInt16();
            }

            // Consumes the record terminator written by WriteEndOfRecord, keeping the stream
            // aligned for the next record.
            BinaryFileUtility.ReadEndOfRecord ( reader );
        }

        /// <summary>
        /// write data to a binary file
        /// </summary>
        /// <param name="writer"></param>
        public override void Write ( BinaryWriter writer )
        {
            // field(s) in base class
            base.Write ( writer );

            // data for this class
            writer.Write ( _startTimeMSec );
            // Narrowed to a byte, so only values up to 255 round-trip.
            writer.Write ( (byte)_transferType );
            writer.Write ( _transferTimeMSec );
            writer.Write ( _transferBytes );

            // 2016-04-26 -- Added in V2.
            byte version = Version;
            // V1 records end without header bytes, matching what Read expects.
            if ( version > 1 )
            {
                writer.Write ( _headerBytes );
            }

            BinaryFileUtility.WriteEndOfRecord ( writer );
        }

        /// <summary>
        /// Read this item from a JSON array
        /// </summary>
        /// <param name="reader"></param>
        public void Read ( JsonObject reader )
        {
            // First check only needs enough elements to read the version; the full size depends on
            // it.
            reader.ValidateArray ( JsonSizeV1 );

            var jsonArray = reader.ArrayObject;

            int index = 0;

            // Version must come first because JsonSize and the header field both depend on it.
            Version = (byte)jsonArray[index++].IntegerObject; ;

            // Second check uses the version just read: 5 elements for V1, 6 for V2.
            reader.ValidateArray ( JsonSize );

            _startTimeMSec = (int)( jsonArray[index++].IntegerObject );
            _transferType = (TransferType)( jsonArray[index++].IntegerObject );
            _transferTimeMSec = (int)( jsonArray[index++].IntegerObject );
            _transferBytes = (int)( jsonArray[index++].IntegerObject );

            byte version = Version;
            _headerBytes = 0;
            if ( version > 1 )
            {
                // Cast to ushort without a range check, so out-of-range JSON values wrap.
                _headerBytes = (ushort)( jsonArray[index++].IntegerObject );
            }
        }

        /// <summary>
        /// Write to JSON array.
        /// </summary>
        /// <param name="writer"></param>
        public void Write ( out JsonObject writer )
        {
            // Capacity sized from JsonSize so the list fits exactly the elements added below.
            List<JsonObject> jsonArray = new List<JsonObject> ( JsonSize );

            jsonArray.Add ( new JsonObject ( Version ) );

            jsonArray.Add ( new JsonObject ( _startTimeMSec ) );
            jsonArray.Add ( new JsonObject ( (int)_transferType ) );
            jsonArray.Add ( new JsonObject ( _transferTimeMSec ) );
            jsonArray.Add ( new JsonObject ( _transferBytes ) );

            byte version = Version;
            if ( version > 1 )
            {
                jsonArray.Add ( new JsonObject ( _headerBytes ) );
            }

            writer = new JsonObject ( jsonArray );
        }

        /// <summary>
        /// Write the contents out in a text file.
        /// </summary>
        /// <param name="writer"></param>
        public void Write ( TextFile writer )
        {
            writer.WriteNextField ( _startTimeMSec.ToString ( CultureInfo.InvariantCulture ) );
            writer.WriteNextField ( _transferType.ToString () );
            // A zero transfer time is written as an empty field rather than a normalized zero.
            writer.WriteNextField ( _transferTimeMSec == 0 ? String.Empty : TransferTimeMSecNormalized.ToString ( CultureInfo.InvariantCulture ) );
            writer.WriteNextField ( _headerBytes.ToString ( CultureInfo.InvariantCulture ) );
            // The true flag marks the last field of the row.
            writer.WriteNextField ( _transferBytes.ToString ( CultureInfo.InvariantCulture ), true );
        }

        /// <summary>
        /// Also requires the base class to match, so Version takes part. TransferData and
        /// TransferDataBinary are not compared.
        /// </summary>
        public bool Equals ( WebSocketDataItem other )
        {
            bool compare = base.Equals ( other ) &&

                _headerBytes.Equals ( other._headerBytes ) &&

                _startTimeMSec.Equals ( other._startTimeMSec ) &&
                _transferTimeMSec.Equals ( other._transferTimeMSec ) &&
                _transferBytes.Equals ( other._transferBytes ) &&
                _transferType.Equals ( other._transferType ) &&

                true;

            return compare;
        }

        /// <summary>
		/// Randomize parameters.
		/// </summary>
		/// <param name="parameters"></param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear before randomizing.
            Clear();

            // Version is picked first because it decides below whether header bytes are generated.
            Version        = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _startTimeMSec    = RandomizeUtility.RandomInt(parameters, RandomizeStartTimeMSec);
            _transferType     = (TransferType)RandomizeUtility.RandomByte(parameters, RandomizeTransferType);
            _transferTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTransferTimeMSec);
            _transferBytes = RandomizeUtility.RandomInt(parameters, RandomizeTransferBytes);

			// Version 2 of this class added these 1 fields...
			if ( 1 < Version )
			{
				// V1 items keep the header count of 0 that Clear set.
				_headerBytes = RandomizeUtility.RandomUShort ( parameters, RandomizeHeaderBytes );
			}
        }

        #endregion

        /// <summary>
        /// Create a duplicate of this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new WebSocketDataItem(this);
        }

        /// <summary>
        /// Get the monitor report headers.
        /// </summary>
        /// <param name="format"></param>
        /// <returns>Monitor report headers.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var reportString = new HtmlWriter();
            // Opens the table and writes the header row; GetMonitorContent rows go inside it.
            // Column order must match the content cells.
            reportString.Table()
                        .Tr()
                        .Th("Start-Time (msec)")
                        .Th("Transfer-Type")
                        .Th("Transfer-Time (msec)")
                        .Th("Header-Bytes")
                        .Th("Transfer-Bytes")
                        .TrEnd();

            return reportString.ToString();
        }

        /// <summary>
        /// Get the monitor report contents
        /// </summary>
        /// <param name="format"></param>
        /// <returns>Monitor report contents.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var reportString = new HtmlWriter();
            reportString.Tr()
                        .Td(_startTimeMSec, "right")
                        .Td(_transferType)
                        .Td(BaseWaterfallMetric.GetTimingString(_transferTimeMSec, false, false) ?? "&nbsp;", "right")
                        .Td(_headerBytes.ToString("n0", CultureInfo.InvariantCulture), "right")
                        .Td(_transferBytes.ToString("n0", CultureInfo.InvariantCulture), "right")
                        .TrEnd();

            return reportString.ToString();
        }

        /// <summary>
        /// Display item.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture,
                "start={0}, type={1}, xfr={2}, hdr={3}, size={4}",
                    _startTimeMSec, _transferType, BaseWaterfallMetric.GetTimingMSec (_transferTimeMSec, true), _headerBytes, _transferBytes);
        }
    }
}
