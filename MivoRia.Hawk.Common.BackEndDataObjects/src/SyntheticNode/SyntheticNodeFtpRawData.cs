/*
 * Holds the timings and byte counts of one FTP synthetic test and moves them between a binary
 * stream, JSON dictionaries, XML nodes, HTML monitor rows, report metrics and text macros. Each
 * binary, JSON, XML and monitor conversion runs the base class first and then appends or reads the
 * FTP fields, so base and FTP data share one stream, dictionary, node or table row. The binary
 * layout begins with an FTP version byte, and the connect and SSL timings follow only when that
 * version is above 1. Update copies fields from FTP test results, and Randomize fills them for
 * tests, choosing the version before the fields that depend on it.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Synthetic Node FTP raw data.
	/// </summary>
	public class SyntheticNodeFtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeFtpRawData>, IRandomize
	{
		#region properties

		/// <summary>
		/// The current version of the FTP data.
		/// </summary>
		public const byte CurrentVersionValueFTP = 2;

		/// <summary>
		/// The version of the FTP data.
		/// </summary>
		public byte VersionFTP { get => _versionFTP; private set => _versionFTP = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFTP); }

		/// <summary>
		/// Gets or sets the ConnectTimeMSec
		/// </summary>
		public int? ConnectTimeMSec { get; set; }

		/// <summary>
		/// Gets or sets the DeleteFileTimeMSec
		/// </summary>
		public int? DeleteFileTimeMSec { get => _deleteFileTimeMSec; set => _deleteFileTimeMSec = value; }

		/// <summary>
		/// Gets or sets the DnsTimeMSec
		/// </summary>
		public int? DnsTimeMSec { get => _dnsTimeMSec; set => _dnsTimeMSec = value; }

		/// <summary>
		/// Gets or sets the DownloadFileSize
		/// </summary>
		public int? DownloadFileSize { get => _downloadFileSize; set => _downloadFileSize = value; }

		/// <summary>
		/// Gets or sets the DownloadFileTimeMSec
		/// </summary>
		public int? DownloadFileTimeMSec { get => _downloadFileTimeMSec; set => _downloadFileTimeMSec = value; }

		/// <summary>
		/// Returns the DownloadFileThroughput.
		/// </summary>
		public double? DownloadFileThroughput => SyntheticUtility.CalculateThroughput(_downloadFileSize ?? 0, _downloadFileTimeMSec ?? 0);

		/// <summary>
		/// Gets or sets the GetFileSizeTimeMSec
		/// </summary>
		public int? GetFileSizeTimeMSec { get => _getFileSizeTimeMSec; set => _getFileSizeTimeMSec = value; }

		/// <summary>
		/// Gets or sets the GetFileSize
		/// </summary>
		public long? GetFileSize { get => _getFileSize; set => _getFileSize = value; }

		/// <summary>
		/// Gets or sets the SslTimeMSec
		/// </summary>
		public int? SslTimeMSec { get; set; }

		/// <summary>
		/// Gets or sets the UploadFileSize
		/// </summary>
		public int? UploadFileSize { get => _uploadFileSize; set => _uploadFileSize = value; }

		/// <summary>
		/// Gets or sets the UploadFileTimeMSec
		/// </summary>
		public int? UploadFileTimeMSec { get => _uploadFileTimeMSec; set => _uploadFileTimeMSec = value; }

		/// <summary>
		/// Returns the version used for JSON.
		/// </summary>
		public override byte JsonVersion => CurrentVersionValueFTP;

		/// <summary>
		/// Returns a list of all metrics supported by this type.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			// Builds the metric list that GetMetricValue and AggregateMeasurement answer for; each
			// of the nine FTP entries here has a matching case in both switches, and any metric
			// added here needs a case in each.
			get
			{
				// A new list is built on every read, so callers can change the returned list
				// without affecting later reads.
				var list = new List<AvailablePartitionTestReportMetricType>();
				list.Add(item: AvailablePartitionTestReportMetricType.ConnectTime);
				list.Add(item: AvailablePartitionTestReportMetricType.DnsTime);
				list.Add(item: AvailablePartitionTestReportMetricType.GetFileSize);
				list.Add(item: AvailablePartitionTestReportMetricType.DeleteFileTime);
				list.Add(item: AvailablePartitionTestReportMetricType.DownloadFileTime);
				list.Add(item: AvailablePartitionTestReportMetricType.UploadFileTime);
				list.Add(item: AvailablePartitionTestReportMetricType.SslTime);
				list.Add(item: AvailablePartitionTestReportMetricType.DownloadFileThroughput);
				list.Add(item: AvailablePartitionTestReportMetricType.GetFileTime);

				// The base metrics go after the FTP ones; any metric not matched by the FTP switch
				// cases falls through to the base implementation.
				list.AddRange(collection: base.RegisteredMetrics);
				return list;
			}
		}
		#endregion

		#region private fields

		/// <summary>
		/// Backing fields for the nullable measurements; null means the value was never measured or
		/// set. ConnectTimeMSec and SslTimeMSec are auto-properties instead, so every method
		/// reaches those two through the property. Adding a measurement means touching the copy
		/// constructor, binary, JSON and XML read and write, Equals, Randomize, Clear, Update, both
		/// metric switches, the macros and both monitor methods.
		/// </summary>
		private int? _deleteFileTimeMSec;
		private int? _dnsTimeMSec;
		private int? _downloadFileSize;
		private int? _downloadFileTimeMSec;
		private long? _getFileSize;
		private int? _getFileSizeTimeMSec;
		private int? _uploadFileSize;
		private int? _uploadFileTimeMSec;

		#endregion

		/// <summary>
		/// Starts at the current version, so a newly built object writes the full layout including
		/// the connect and SSL timings.
		/// </summary>
		private byte _versionFTP = CurrentVersionValueFTP;

		#region constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public SyntheticNodeFtpRawData() { }

		/// <summary>
		/// Implements copy constructor.
		/// </summary>
		/// <param name="copyFrom">Object to copy from.</param>
		public SyntheticNodeFtpRawData(SyntheticNodeFtpRawData copyFrom) :
			base(copyFrom: copyFrom)
		{
			// The version is copied as well, so a clone of a version 1 record keeps writing the
			// shorter version 1 binary layout.
			_versionFTP = copyFrom._versionFTP;
			// ConnectTimeMSec and SslTimeMSec have no backing fields and are copied through their
			// properties; the others are copied field to field.
			ConnectTimeMSec = copyFrom.ConnectTimeMSec;
			_deleteFileTimeMSec = copyFrom._deleteFileTimeMSec;
			_dnsTimeMSec = copyFrom._dnsTimeMSec;
			_downloadFileSize = copyFrom._downloadFileSize;
			_downloadFileTimeMSec = copyFrom._downloadFileTimeMSec;
			_getFileSize = copyFrom._getFileSize;
			_getFileSizeTimeMSec = copyFrom._getFileSizeTimeMSec;
			SslTimeMSec = copyFrom.SslTimeMSec;
			_uploadFileSize = copyFrom._uploadFileSize;
			_uploadFileTimeMSec = copyFrom._uploadFileTimeMSec;
		}
		#endregion

		#region static public methods

		/// <summary>
		/// Returns all randomization parameters for this class.
		/// </summary>
		/// <param name="version">Desired version.</param>
		/// <param name="parameters">Input parameters.</param>
		/// <returns>Output parameters.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base parameters are requested with a fixed version argument of 4, whatever
			// version the caller asked for; only the FTP layer below uses the version argument.
			IDictionary<string, RandomizeParameter> newParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(version: 4, parameters: parameters);

			// Layers the FTP version entry, under RandomizeVersionFTPKey, onto the parameters
			// returned by the base class.
			return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueFTP, RandomizeVersionFTPKey);
		}
		#endregion

		#region public overridden methods

		/// <summary>
		/// Implements the ICloneable interface.
		/// </summary>
		/// <returns>Returns the cloned object.</returns>
		public override object Clone() => new SyntheticNodeFtpRawData(copyFrom: this);

		/// <summary>
		/// Writes the object to the passed-in file, without a "end of record" token.
		/// </summary>
		/// <param name="writer">The stream to write the data to.</param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// The base record goes first because ReadNoEndOfRecord reads the base record first;
			// swapping the order would shift every following value in the stream.
			base.WriteNoEndOfRecord(writer: writer);

			// The version byte is written before the fields because the reader needs it to decide
			// whether the version 2 fields follow. The field is passed by ref, so the version
			// check below tests whatever value this call leaves in it.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFTP, CurrentVersionValueFTP));

			// This order (DNS, upload size and time, get size and time, download size and time,
			// delete) differs from the declaration order and must stay identical to the reads in
			// ReadNoEndOfRecord.
			BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _uploadFileSize);
			BinaryFileUtility.WriteNullable(writer, _uploadFileTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _getFileSize);
			BinaryFileUtility.WriteNullable(writer, _getFileSizeTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _downloadFileSize);
			BinaryFileUtility.WriteNullable(writer, _downloadFileTimeMSec);
			BinaryFileUtility.WriteNullable(writer, _deleteFileTimeMSec);

			// Deal with members added in version 2
			//
			if (_versionFTP > 1)
			{
				// Written only for versions above 1; a version 1 record ends after the delete
				// time, so the reader must see the same version byte to stay aligned.
				BinaryFileUtility.WriteNullable(writer, ConnectTimeMSec);
				BinaryFileUtility.WriteNullable(writer, SslTimeMSec);
			}
		}

		/// <summary>
		/// Reads the object from the passed in file, without the "end of record"
		///  token.
		/// </summary>
		/// <param name="reader">The stream to read the data from.</param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			// The base part must be consumed first so the stream sits on the FTP version byte.
			base.ReadNoEndOfRecord(reader: reader);

			// The setter runs ValidateVersionForReading against CurrentVersionValueFTP before the
			// value is stored and used for the version check below.
			VersionFTP = reader.ReadByte();
			// The reads mirror the write order exactly; each ReadNullable writes straight into its
			// backing field through the out parameter.
			BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _uploadFileSize);
			BinaryFileUtility.ReadNullable(reader, out _uploadFileTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _getFileSize);
			BinaryFileUtility.ReadNullable(reader, out _getFileSizeTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _downloadFileSize);
			BinaryFileUtility.ReadNullable(reader, out _downloadFileTimeMSec);
			BinaryFileUtility.ReadNullable(reader, out _deleteFileTimeMSec);

			// Deal with members added in version 2
			//
			if (_versionFTP > 1)
			{
				// In a version 1 record these two values are absent from the stream, so
				// ConnectTimeMSec and SslTimeMSec keep whatever values they held before the read.
				BinaryFileUtility.ReadNullable(reader, out int? intValue);
				ConnectTimeMSec = intValue;
				BinaryFileUtility.ReadNullable(reader, out intValue);
				SslTimeMSec = intValue;
			}

		}

		/// <summary>
		/// Writes current data to a json parser.
		/// </summary>
		/// <param name="dictionary">Target parser.</param>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			// Base data is written into the same dictionary first; the FTP values go into two
			// sub-dictionaries named by JsonKeyTimings and JsonKeyByteCounters.
			base.Write(dictionary: dictionary);

			// Every millisecond timing goes into this sub-dictionary, and the three sizes go into
			// the byte-counter one below.
			IDictionary<string, JsonObject> jsonTimingDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);

			// Null values are skipped rather than written, so a missing key on read means "not
			// measured". For example, with only the DNS time set to 12, the timings section holds
			// just Dns = 12.
			if (ConnectTimeMSec.HasValue)
			{
				jsonTimingDictionary[key: JsonSubKeyConnectTimeMSec] = new JsonObject(value: ConnectTimeMSec.Value);
			}
			if (_deleteFileTimeMSec.HasValue)
			{
				jsonTimingDictionary[key: JsonSubKeyDeleteFileTimeMSec] = new JsonObject(value: _deleteFileTimeMSec.Value);
			}
			if (_dnsTimeMSec.HasValue)
			{
				// The DNS key is a literal rather than a constant, and Read and the XML methods
				// use the same literal, so all of them must change together.
				jsonTimingDictionary[key: "Dns"] = new JsonObject(value: _dnsTimeMSec.Value);
			}
			if (_downloadFileTimeMSec.HasValue)
			{
				jsonTimingDictionary[key: JsonSubKeyDownloadFileTimeMSec] = new JsonObject(value: _downloadFileTimeMSec.Value);
			}
			if (_getFileSizeTimeMSec.HasValue)
			{
				jsonTimingDictionary[key: JsonSubKeyGetFileSizeTimeMSec] = new JsonObject(value: _getFileSizeTimeMSec.Value);
			}
			if (SslTimeMSec.HasValue)
			{
				jsonTimingDictionary[key: JsonSubKeySslTimeMSec] = new JsonObject(value: SslTimeMSec.Value);
			}
			if (_uploadFileTimeMSec.HasValue)
			{
				// The upload time is stored under JsonSubKeyUploadFileSizeTimeMSec, which is the
				// key name despite holding only the upload time.
				jsonTimingDictionary[key: JsonSubKeyUploadFileSizeTimeMSec] = new JsonObject(value: _uploadFileTimeMSec.Value);
			}

			// Sizes live in their own section because their keys reuse the timing key strings.
			IDictionary<string, JsonObject> jsonByteCountersDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);

			if (_downloadFileSize.HasValue)
			{
				// The download size key and the download time key are both "Download", so they can
				// share a name only because they sit in different sections. A download of 1000
				// bytes taking 50 ms therefore gives Download = 50 under timings and Download =
				// 1000 under byte counters.
				jsonByteCountersDictionary[key: JsonSubKeyDownloadFileSize] = new JsonObject(value: _downloadFileSize.Value);
			}
			if (_getFileSize.HasValue)
			{
				jsonByteCountersDictionary[key: JsonSubKeyGetFileSize] = new JsonObject(value: _getFileSize.Value);
			}
			if (_uploadFileSize.HasValue)
			{
				jsonByteCountersDictionary[key: JsonSubKeyUploadFileSize] = new JsonObject(value: _uploadFileSize.Value);
			}
		}

		/// <summary>
		/// Reads current data from a json parser.
		/// </summary>
		/// <param name="dictionary">Target parser.</param>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			// The base fields are read from the top-level dictionary before the FTP sections are
			// looked up.
			base.Read(dictionary: dictionary);
			IDictionary<string, JsonObject> jsonTimingDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);

			// A missing timings section leaves every timing field unchanged; nothing is reset to
			// null here.
			if (jsonTimingDictionary != null)
			{
				// A key that is missing or whose value is not an integer is ignored and leaves the
				// current value in place. MathUtility.ValidateInt converts the parsed integer
				// object to the stored int.
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeyConnectTimeMSec, value: out JsonObject jsonValue) && jsonValue.IsInteger)
				{
					ConnectTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeyDeleteFileTimeMSec, value: out jsonValue) && jsonValue.IsInteger)
				{
					_deleteFileTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: "Dns", value: out jsonValue) && jsonValue.IsInteger)
				{
					_dnsTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeyDownloadFileTimeMSec, value: out jsonValue) && jsonValue.IsInteger)
				{
					_downloadFileTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeyGetFileSizeTimeMSec, value: out jsonValue) && jsonValue.IsInteger)
				{
					_getFileSizeTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeySslTimeMSec, value: out jsonValue) && jsonValue.IsInteger)
				{
					SslTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonTimingDictionary.TryGetValue(key: JsonSubKeyUploadFileSizeTimeMSec, value: out jsonValue) && jsonValue.IsInteger)
				{
					_uploadFileTimeMSec = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
			}

			// Looked up separately from the timings, so either section can be missing without
			// affecting the other.
			IDictionary<string, JsonObject> jsonByteCountersDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);

			if (jsonByteCountersDictionary != null)
			{
				if (jsonByteCountersDictionary.TryGetValue(key: JsonSubKeyDownloadFileSize, value: out JsonObject jsonValue) && jsonValue.IsInteger)
				{
					_downloadFileSize = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
				if (jsonByteCountersDictionary.TryGetValue(key: JsonSubKeyGetFileSize, value: out jsonValue) && jsonValue.IsInteger)
				{
					// Only the get-file size is a long, so it goes through ValidateLong; the other
					// two sizes are ints.
					_getFileSize = MathUtility.ValidateLong(value: jsonValue.IntegerObject);
				}
				if (jsonByteCountersDictionary.TryGetValue(key: JsonSubKeyUploadFileSize, value: out jsonValue) && jsonValue.IsInteger)
				{
					_uploadFileSize = MathUtility.ValidateInt(value: jsonValue.IntegerObject);
				}
			}
		}

		/// <summary>
		/// Writes current data to an XmlNode.
		/// </summary>
		/// <param name="parent">Target parent node.</param>
		/// <param name="document">Target XML document.</param>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			// The base content is written under the same parent node before the FTP sections are
			// added beside it.
			base.Write(parent: parent, document: document);
			// The XML section and element names reuse the JSON key constants, so renaming a JSON
			// key also renames the XML element.
			XmlNode timingNode = XmlUtility.GetXmlNodeForWriting(parent: parent, document: document, sectionHeader: JsonKeyTimings);

			// As in the JSON writer, null values produce no element at all.
			if (ConnectTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeyConnectTimeMSec, value: ConnectTimeMSec.Value);
			}
			if (_deleteFileTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeyDeleteFileTimeMSec, value: _deleteFileTimeMSec.Value);
			}
			if (_dnsTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: "Dns", value: _dnsTimeMSec.Value);
			}
			if (_downloadFileTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeyDownloadFileTimeMSec, value: _downloadFileTimeMSec.Value);
			}
			if (_getFileSizeTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeyGetFileSizeTimeMSec, value: _getFileSizeTimeMSec.Value);
			}
			if (SslTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeySslTimeMSec, value: SslTimeMSec.Value);
			}
			if (_uploadFileTimeMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: timingNode, document: document, nodeName: JsonSubKeyUploadFileSizeTimeMSec, value: _uploadFileTimeMSec.Value);
			}

			// The sizes get their own section node, which keeps the three "Download", "Get" and
			// "Upload" names from colliding with the timing elements of the same name.
			XmlNode byteCountersNode = XmlUtility.GetXmlNodeForWriting(parent: parent, document: document, sectionHeader: JsonKeyByteCounters);

			if (_downloadFileSize.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: byteCountersNode, document: document, nodeName: JsonSubKeyDownloadFileSize, value: _downloadFileSize.Value);
			}
			if (_getFileSize.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: byteCountersNode, document: document, nodeName: JsonSubKeyGetFileSize, value: _getFileSize.Value);
			}
			if (_uploadFileSize.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(parent: byteCountersNode, document: document, nodeName: JsonSubKeyUploadFileSize, value: _uploadFileSize.Value);
			}
		}

		/// <summary>
		/// Reads current data from an XmlNode.
		/// </summary>
		/// <param name="parent">Target parent node.</param>
		public override void Read(XmlNode parent)
		{
			// Base data is read first from the same parent node that the FTP sections sit under.
			base.Read(parent: parent);

			// A null node means the section is absent; then the timing fields keep their current
			// values.
			XmlNode timingNode = XmlUtility.GetXmlNodeForReading(parent: parent, key: JsonKeyTimings);
			// One node variable is reused for every lookup in both sections.
			XmlNode node;
			if (timingNode != null)
			{
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeyConnectTimeMSec);
				if (node != null)
				{
					// Only the presence of an element is checked here; how its text becomes a
					// number is left to XmlUtility.GetXmlNodeInt.
					ConnectTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeyDeleteFileTimeMSec);
				if (node != null)
				{
					_deleteFileTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: "Dns");
				if (node != null)
				{
					_dnsTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeyDownloadFileTimeMSec);
				if (node != null)
				{
					_downloadFileTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeyGetFileSizeTimeMSec);
				if (node != null)
				{
					_getFileSizeTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeySslTimeMSec);
				if (node != null)
				{
					SslTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: timingNode, key: JsonSubKeyUploadFileSizeTimeMSec);
				if (node != null)
				{
					_uploadFileTimeMSec = XmlUtility.GetXmlNodeInt(node: node);
				}
			}

			// Looked up independently of the timings section, so either may be absent.
			XmlNode byteCountersNode = XmlUtility.GetXmlNodeForReading(parent: parent, key: JsonKeyByteCounters);

			if (byteCountersNode != null)
			{
				node = XmlUtility.GetXmlNodeForReading(parent: byteCountersNode, key: JsonSubKeyDownloadFileSize);
				if (node != null)
				{
					_downloadFileSize = XmlUtility.GetXmlNodeInt(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: byteCountersNode, key: JsonSubKeyGetFileSize);
				if (node != null)
				{
					// The get-file size is parsed as a long to match its field type; the other
					// sizes use GetXmlNodeInt.
					_getFileSize = XmlUtility.GetXmlNodeLong(node: node);
				}
				node = XmlUtility.GetXmlNodeForReading(parent: byteCountersNode, key: JsonSubKeyUploadFileSize);
				if (node != null)
				{
					_uploadFileSize = XmlUtility.GetXmlNodeInt(node: node);
				}
			}
		}

		/// <summary>
		/// Compares this object to another object.
		/// </summary>
		/// <param name="other">Object to compare to.</param>
		/// <returns>Returns whether the object is the same or not.</returns>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			// A null argument or any other record type fails the pattern match, so mixed types
			// never compare equal.
			if (other is SyntheticNodeFtpRawData otherData)
			{
				return Equals(other: otherData);
			}

			// Reached for null and for every type other than this one.
			return false;
		}

		/// <summary>
		/// Compares this object to another object.
		/// </summary>
		/// <param name="other">Object to compare to.</param>
		/// <returns>Returns whether the object is the same or not.</returns>
		public bool Equals(SyntheticNodeFtpRawData other)
		{
			// The base fields must match before any FTP field is compared.
			if (base.Equals(other: other))
			{
				// GetValueOrDefault makes a null value and zero compare equal: a record that never
				// measured DNS matches one with a DNS time of 0. The FTP version is not part of
				// the comparison.
				if (ConnectTimeMSec.GetValueOrDefault().Equals(other.ConnectTimeMSec.GetValueOrDefault())
					&& _deleteFileTimeMSec.GetValueOrDefault().Equals(other._deleteFileTimeMSec.GetValueOrDefault())
					&& _dnsTimeMSec.GetValueOrDefault().Equals(other._dnsTimeMSec.GetValueOrDefault())
					&& _downloadFileSize.GetValueOrDefault().Equals(other._downloadFileSize.GetValueOrDefault())
					&& _downloadFileTimeMSec.GetValueOrDefault().Equals(other._downloadFileTimeMSec.GetValueOrDefault())
					&& _getFileSize.GetValueOrDefault().Equals(other._getFileSize.GetValueOrDefault())
					&& _getFileSizeTimeMSec.GetValueOrDefault().Equals(other._getFileSizeTimeMSec.GetValueOrDefault())
					&& SslTimeMSec.GetValueOrDefault().Equals(other.SslTimeMSec.GetValueOrDefault())
					&& _uploadFileSize.GetValueOrDefault().Equals(other._uploadFileSize.GetValueOrDefault())
					&& _uploadFileTimeMSec.GetValueOrDefault().Equals(other._uploadFileTimeMSec.GetValueOrDefault()))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Randomizes the data so that we can simulate random data for testing.
		/// </summary>
		/// <param name="parameters">Parameters provided for control.</param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The base fields are randomized first, using the same parameter dictionary.
			base.Randomize(parameters: parameters);

			// The version is drawn before the fields because the check below uses it to decide
			// whether the connect and SSL timings are generated.
			VersionFTP = RandomizeUtility.RandomByte(parameters, RandomizeVersionFTP);
			_deleteFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDeleteFileTimeMSec);
			_dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
			_downloadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileSize);
			_downloadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileTimeMSec);
			_getFileSize = RandomizeUtility.RandomLong(parameters, RandomizeGetFileSize);
			_getFileSizeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeGetFileSizeTimeMSec);
			_uploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileSize);
			_uploadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileTimeMSec);

			// Deal with members added in version 2
			//
			if (VersionFTP > 1)
			{
				// When the drawn version is 1, these two properties are not assigned and keep
				// their previous values, matching what the binary reader does for a version 1
				// record.
				ConnectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
				SslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
			}
		}

		/// <summary>
		/// Resets the data to its initial array of data, as if after construction.
		/// </summary>
		public override void Clear()
		{
			// Resets base data first, then sets every nullable measurement to null, which marks
			// all of them as not measured.
			base.Clear();
			// For a nullable int, default is null rather than 0, so the JSON, XML and monitor
			// output treat these values as absent afterwards.
			ConnectTimeMSec = default;
			_deleteFileTimeMSec = default;
			_dnsTimeMSec = default;
			_downloadFileSize = default;
			_downloadFileTimeMSec = default;
			_getFileSize = default;
			_getFileSizeTimeMSec = default;
			_uploadFileSize = default;
			_uploadFileTimeMSec = default;
			SslTimeMSec = default;
		}

		/// <summary>
		/// Updates the current data with data from another object, for example, results data.
		/// </summary>
		/// <param name="data">Source data.</param>
		/// <param name="useTransactionValue">Whether to use transaction data.</param>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Results of any other type make the method return before the base update runs, so the
			// base data is not touched either.
			if (!(data is SyntheticNodeFtpTestResultsData ftpResultsData))
			{
				return;
			}

			// Base fields are updated only after the type check succeeds.
			base.Update(data: data, useTransactionValue: useTransactionValue);

			// All FTP values below come from this one FtpData object of the results.
			FtpData ftpData = ftpResultsData.Ftp;
			// The DNS time is copied even when DNS failed, so a failed lookup still records its
			// normalized DNS time.
			_dnsTimeMSec = ftpData.DnsTimeMSecNormalized;

			// After a DNS failure no other FTP step is taken from the results, and those fields
			// keep their previous values.
			if (!ftpData.HasDnsFailure)
			{
				// Each step is gated on its raw time being non-zero, but the normalized time is
				// what gets stored. For example, an upload time of 0 means the upload size and
				// time are both left as they were.
				if (ftpData.UploadFileTimeMSec != 0)
				{
					_uploadFileSize = ftpData.UploadFileSize;
					_uploadFileTimeMSec = ftpData.UploadFileTimeMSecNormalized;
				}
				if (ftpData.GetFileSizeTimeMSec != 0)
				{
					_getFileSize = ftpData.GetFileSize;
					_getFileSizeTimeMSec = ftpData.GetFileSizeTimeMSecNormalized;
				}
				if (ftpData.DownloadFileTimeMSec != 0)
				{
					_downloadFileSize = ftpData.DownloadFileSize;
					_downloadFileTimeMSec = ftpData.DownloadFileTimeMSecNormalized;
				}
				if (ftpData.DeleteFileTimeMSec != 0)
				{
					_deleteFileTimeMSec = ftpData.DeleteFileTimeMSecNormalized;
				}
				// The results use "Msec" spelling for the connect and SSL members; the same zero
				// check applies to both.
				if (ftpData.ConnectTimeMsec != 0)
				{
					ConnectTimeMSec = ftpData.ConnectTimeMsecNormalized;
				}
				if (ftpData.SslTimeMsec != 0)
				{
					SslTimeMSec = ftpData.SslTimeMsecNormalized;
				}
			}
		}
		#endregion

		#region public override methods
		/// <summary>
		/// Returns a metric value.
		/// </summary>
		/// <param name="metricType">Type of metric.</param>
		/// <param name="helperData">Helper data.</param>
		/// <returns>Return a metric value.</returns>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Starts as null, so any metric case whose field is null reports null rather than 0.
			double? value = null;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.ConnectTime:
					// The int? converts implicitly to double?, so null stays null and 250 becomes
					// 250.0.
					value = ConnectTimeMSec;
					break;

				case AvailablePartitionTestReportMetricType.DnsTime:
					// The explicit null check gives the same result as the implicit int? to
					// double? conversion used for ConnectTime.
					value = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value : (double?)null;
					break;

				case AvailablePartitionTestReportMetricType.GetFileSize:
					// The GetFileSize metric reports the size held in _getFileSize, converted from
					// long to double.
					value = _getFileSize.HasValue ? _getFileSize.Value : (double?)null;
					break;

				case AvailablePartitionTestReportMetricType.DeleteFileTime:
					value = _deleteFileTimeMSec.HasValue ? _deleteFileTimeMSec.Value : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.DownloadFileTime:
					value = _downloadFileTimeMSec.HasValue ? _downloadFileTimeMSec.Value : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.UploadFileTime:
					value = _uploadFileTimeMSec.HasValue ? _uploadFileTimeMSec.Value : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.SslTime:
					value = SslTimeMSec.HasValue ? SslTimeMSec.Value : (double?)null;
					break;
				case AvailablePartitionTestReportMetricType.DownloadFileThroughput:
					// DownloadFileThroughput passes a null size or time to
					// SyntheticUtility.CalculateThroughput as 0, so the result for missing data
					// depends entirely on that utility.
					value = DownloadFileThroughput;
					break;
				case AvailablePartitionTestReportMetricType.GetFileTime:
					// The GetFileTime metric reads the get-file-size timing field.
					value = _getFileSizeTimeMSec.HasValue ? _getFileSizeTimeMSec.Value : (double?)null;
					break;
				default:
					// Every metric not listed in RegisteredMetrics' FTP part is answered by the
					// base class.
					value = base.GetMetricValue(metricType: metricType, helperData: helperData);
					break;
			}

			return value;
		}

		/// <summary>
		/// Aggregates a measurement into the data.
		/// </summary>
		/// <param name="measurement">Measurement to aggregate.</param>
		/// <param name="metricType">Metric type.</param>
		/// <param name="helperData">Helper data.</param>
		/// <returns>Whether a measurement was aggregated or not.</returns>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Stays false unless the chosen case or the base class reports that a value was
			// aggregated.
			bool wasAggregated = false;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.ConnectTime:
					// Each case hands the nullable value to the inherited AggregateMeasurement
					// overload; the null handling is left to that overload.
					wasAggregated = AggregateMeasurement(measurement: measurement, value: ConnectTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.DnsTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _dnsTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.GetFileSize:
					// The long file size uses its own overload match, not an int conversion.
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _getFileSize);
					break;
				case AvailablePartitionTestReportMetricType.DeleteFileTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _deleteFileTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.DownloadFileTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _downloadFileTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.UploadFileTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _uploadFileTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.SslTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: SslTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.DownloadFileThroughput:
					// The throughput is recomputed from size and time each time it is read.
					wasAggregated = AggregateMeasurement(measurement: measurement, value: DownloadFileThroughput);
					break;
				case AvailablePartitionTestReportMetricType.GetFileTime:
					wasAggregated = AggregateMeasurement(measurement: measurement, value: _getFileSizeTimeMSec);
					break;
				default:
					// Metrics outside the FTP set are passed to the base class along with the
					// helper data.
					wasAggregated = base.AggregateMeasurement(measurement: measurement, metricType: metricType, helperData: helperData);
					break;
			}

			return wasAggregated;
		}

		/// <summary>
		/// Handles macros.
		/// </summary>
		/// <param name="keyword">Keyword for the macro.</param>
		/// <param name="parameters">Parameters for the macro.</param>
		/// <param name="result">Resulting value.</param>
		/// <returns>True if the macro could be handled, false otherwise.</returns>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			// Starting at null is what makes an unknown keyword return false at the end.
			result = null;
			// Matching is case-insensitive: "TimingDNS" and "timingdns" select the same case. The
			// lowered keyword is also what the base class receives.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				case "bytedownload":
					// A null value yields an empty string rather than null, so the macro still
					// counts as handled. ToString uses the current culture.
					result = _downloadFileSize.HasValue ? _downloadFileSize.Value.ToString() : string.Empty;
					break;

				case "byteget":
					result = _getFileSize.HasValue ? _getFileSize.Value.ToString() : string.Empty;
					break;

				case "byteupload":
					result = _uploadFileSize.HasValue ? _uploadFileSize.Value.ToString() : string.Empty;
					break;

				case "timingconnect":
					result = ConnectTimeMSec.HasValue ? ConnectTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingdelete":
					result = _deleteFileTimeMSec.HasValue ? _deleteFileTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingdns":
					result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingdownload":
					result = _downloadFileTimeMSec.HasValue ? _downloadFileTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingget":
					result = _getFileSizeTimeMSec.HasValue ? _getFileSizeTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingssl":
					result = SslTimeMSec.HasValue ? SslTimeMSec.Value.ToString() : string.Empty;
					break;

				case "timingupload":
					result = _uploadFileTimeMSec.HasValue ? _uploadFileTimeMSec.Value.ToString() : string.Empty;
					break;

				default:
					// The base return value is not used; success is judged only by whether the
					// base set result to a non-null string.
					base.HandleMacros(keyword: keyword, parameters: parameters, result: out result);
					break;
			}

			// True for every FTP keyword, including those whose value is missing, and for any
			// keyword the base resolved.
			return result != null;
		}
		#endregion

		#region protected override methods
		/// <summary>
		/// Returns the header for the monitor content.
		/// </summary>
		/// <param name="format">Output format.</param>
		/// <returns>Monitor header.</returns>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			// Base columns come first, so the FTP header cells line up with the FTP cells
			// GetMonitorContentAdditional appends after the base content.
			var htmlWriter = new HtmlWriter();
			htmlWriter.Append(text: base.GetMonitorHeaderAdditional(format: format));
			// Ten header cells, whose order must match the ten Td calls in
			// GetMonitorContentAdditional exactly; "<br/>" splits each header over two lines.
			htmlWriter.Th(text: "DNS<br/>Time").
				Th(text: "Upload-File<br/>Size").
				Th(text: "Upload-File<br/>Time").
				Th(text: "Get-File<br/>Size").
				Th(text: "Get-File<br/>Size-Time").
				Th(text: "Download-File<br/>Size").
				Th(text: "Download-File<br/>Time").
				Th(text: "Delete-File<br/>Time").
				Th(text: "Connect<br/>Time").
				Th(text: "SSL<br/>Time");

			return htmlWriter.ToString();
		}

		/// <summary>
		/// Returns the additional content for the monitor.
		/// </summary>
		/// <param name="format">Output format.</param>
		/// <returns>Monitor content.</returns>
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			// Builds one table row in the same column order as GetMonitorHeaderAdditional.
			var htmlWriter = new HtmlWriter();

			htmlWriter.Append(text: base.GetMonitorContentAdditional(format: format));
			// "n0" with the invariant culture prints whole numbers with comma grouping, so 12345
			// becomes "12,345"; a missing value prints "&nbsp;" so the cell is not empty and the
			// row keeps its column layout.
			htmlWriter.Td(text: _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _uploadFileSize.HasValue ? _uploadFileSize.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _uploadFileTimeMSec.HasValue ? _uploadFileTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _getFileSize.HasValue ? _getFileSize.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _getFileSizeTimeMSec.HasValue ? _getFileSizeTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _downloadFileSize.HasValue ? _downloadFileSize.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _downloadFileTimeMSec.HasValue ? _downloadFileTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: _deleteFileTimeMSec.HasValue ? _deleteFileTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: ConnectTimeMSec.HasValue ? ConnectTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
				Td(text: SslTimeMSec.HasValue ? SslTimeMSec.Value.ToString(format: "n0", provider: System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");

			// Returns base cells followed by the ten FTP cells as one HTML fragment.
			return htmlWriter.ToString();
		}
		#endregion

		#region const members

		/// <summary>
		/// Classname; used for XML reporting.
		///  </summary>
		public const string ClassName = nameof(SyntheticNodeFtpRawData);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeVersionFTPKey = "SyntheticNodeFtpRawData.Version";

		/// <summary>
		/// The version parameter is built from its key and CurrentVersionValueFTP; Randomize reads
		/// it before deciding whether to fill the connect and SSL timings.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionFTP = new RandomizeParameter(RandomizeVersionFTPKey, CurrentVersionValueFTP);

		/// <summary>
		/// Used as both the JSON key and the XML element name for the connect time in the timings
		/// section.
		/// </summary>
		private const string JsonSubKeyConnectTimeMSec = "Connect";
		/// <summary>
		///  Randomization parameter key.
		/// </summary>
		public const string RandomizeConnectTimeMSecKey = "SyntheticNodeFtpRawData.ConnectTimeMSec";

		/// <summary>
		/// Each measurement has a public key constant and a private parameter object;
		/// RandomizeUtility reads the named value from the parameters passed to Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeDeleteFileTimeMSecKey = "SyntheticNodeFtpRawData.DeleteFileTimeMSec";

		private static readonly RandomizeParameter RandomizeDeleteFileTimeMSec = new RandomizeParameter(RandomizeDeleteFileTimeMSecKey, 1, 10);

		/// <summary>
		/// Declared before its key constant, which works because const values are fixed at compile
		/// time and do not depend on static initialization order.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeDnsTimeMSecKey = "SyntheticNodeFtpRawData.DnsTimeMSec";

		private static readonly RandomizeParameter RandomizeDownloadFileSize = new RandomizeParameter(RandomizeDownloadFileSizeKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeDownloadFileSizeKey = "SyntheticNodeFtpRawData.DownloadFileSize";

		private static readonly RandomizeParameter RandomizeDownloadFileTimeMSec = new RandomizeParameter(RandomizeDownloadFileTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeDownloadFileTimeMSecKey = "SyntheticNodeFtpRawData.DownloadFileTimeMSec";

		private static readonly RandomizeParameter RandomizeGetFileSize = new RandomizeParameter(RandomizeGetFileSizeKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeGetFileSizeKey = "SyntheticNodeFtpRawData.GetFileSize";

		private static readonly RandomizeParameter RandomizeGetFileSizeTimeMSec = new RandomizeParameter(RandomizeGetFileSizeTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeGetFileSizeTimeMSecKey = "SyntheticNodeFtpRawData.GetFileSizeTimeMSec";

		private static readonly RandomizeParameter RandomizeUploadFileSize = new RandomizeParameter(RandomizeUploadFileSizeKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeUploadFileSizeKey = "SyntheticNodeFtpRawData.UploadFileSize";

		private static readonly RandomizeParameter RandomizeUploadFileTimeMSec = new RandomizeParameter(RandomizeUploadFileTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeUploadFileTimeMSecKey = "SyntheticNodeFtpRawData.UploadFileTimeMSec";

		private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 10);

		/// <summary>
		/// Randomization parameter key.
		/// </summary>
		public const string RandomizeSslTimeMSecKey = "SyntheticNodeFtpRawData.SslTimeMSec";

		/// <summary>
		/// These names are shared by the JSON keys and the XML element names, and they must stay
		/// unique within each section.
		/// </summary>
		private const string JsonSubKeyDeleteFileTimeMSec = "Delete";
		private const string JsonSubKeyDownloadFileSize = "Download";
		/// <summary>
		/// The same string as the download size key; this works only because times and sizes are
		/// written to separate sections.
		/// </summary>
		private const string JsonSubKeyDownloadFileTimeMSec = "Download";
		private const string JsonSubKeyGetFileSize = "Get";
		/// <summary>
		/// Shared with the get-file size key for the same reason; the two never meet in one
		/// section.
		/// </summary>
		private const string JsonSubKeyGetFileSizeTimeMSec = "Get";
		private const string JsonSubKeySslTimeMSec = "Ssl";
		private const string JsonSubKeyUploadFileSize = "Upload";
		private const string JsonSubKeyUploadFileSizeTimeMSec = "Upload";
		#endregion
	}
}
