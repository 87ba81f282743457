/*
 * Holds response content, script error records, a list container for those errors, and per-phase
 * request timings. Each type writes itself to the JsonObject model, reads itself back, compares by
 * value, resets with Clear, and fills itself with random test data by passing the caller's
 * parameter dictionary and a built-in default RandomizeParameter to RandomizeUtility. Response
 * content and timings accept either a full or a short JSON key when reading, but write only full
 * keys. Timings keep a nullable value per phase, and the ...MSec properties map each one to a
 * plain integer so the phases can be summed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	//
	//
	// ********  Misc Classes  ********
	//
	//

	public class HarResponseContent : HarMimeTypeTextData
		, IEquatable<HarResponseContent>
		, IJsonReaderWriter
		, IRandomize
	{
		#region Overrides

		/// <summary>
		/// Lets the base class build the JSON object first, then adds this class's keys to the same
		/// dictionary. Size is always written, compression only when positive, and encoding only
		/// when non-empty.
		/// </summary>
		public override void Write(out JsonObject writer)
		{
			base.Write(out writer);

			// Reuses the dictionary the base Write placed in writer, so these keys sit beside the
			// base keys in one JSON object.
			var dictionary = writer.DictionaryObject;
			dictionary[JsonKeySize] = new JsonObject(_size);
			// A compression of zero or less is left out. Reading it back leaves _compression
			// unchanged, and after Clear or on a new object that value is 0.
			if (_compression > 0L)
				dictionary[JsonKeyCompression] = new JsonObject(_compression);

			if (!string.IsNullOrEmpty((_encoding)))
				dictionary[JsonKeyEncoding] = new JsonObject(_encoding);
		}

		/// <summary>
		/// Nothing is reset here. A key that is absent leaves the field with its current value, so
		/// reading into a used instance can keep old size, compression or encoding.
		/// </summary>
		public override void Read(JsonObject reader)
		{
			base.Read(reader);

			var dictionary = reader.DictionaryObject;
			if (dictionary != null)
			{
				JsonObject jo;
				// The short key is tried first. If both short and full keys are present, the short
				// one wins. The same order applies to compression below.
				if (dictionary.TryGetValue(JsonKeySizeAbbreviated, out jo) || dictionary.TryGetValue(JsonKeySize, out jo))
				{
					_size = jo.IntegerObject;
				}
				if (dictionary.TryGetValue(JsonKeyCompressionAbbreviated, out jo) || dictionary.TryGetValue(JsonKeyCompression, out jo))
				{
					_compression = jo.IntegerObject;
				}
				// Encoding has no short form and is read only under the full key.
				if (dictionary.TryGetValue(JsonKeyEncoding, out jo))
					Encoding = jo.StringObject;
			}
		}

		#endregion Overrides

		public HarResponseContent()
		{
		}

		/// <summary>
		/// Copies this class's three fields after the base constructor has copied the base data.
		/// </summary>
		public HarResponseContent(HarResponseContent copyFrom)
			: base(copyFrom)
		{
			_compression = copyFrom._compression;
			_encoding = copyFrom._encoding;
			_size = copyFrom._size;
		}

		/// <summary>
		/// Size and compression are taken as int and widened to the long fields.
		/// </summary>
		public HarResponseContent(int size, int compression, string mimeType, string text, string encoding)
			: base(mimeType, text)
		{
			_size = size;
			_compression = compression;
			Encoding = encoding;
		}

		#region Properties

		public long Compression
		{
			get { return _compression; }
			set { _compression = value; }
		}

		/// <summary>
		/// Size minus compression. For example, size 5000 and compression 1200 give 3800.
		/// </summary>
		public long ContentBytes
		{
			get { return (int)(_size - _compression); }
		}

		/// <summary>
		/// Returns the stored size unchanged, so Size and this property always agree.
		/// </summary>
		public long ContentBytesDecompressed
		{
			get { return _size; }
		}

		public string Encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

		public long Size
		{
			get { return _size; }
			set { _size = value; }
		}

		#endregion Properties

		#region Equality

		/// <summary>
		/// Base fields must match first. Then size, encoding (ordinal string equality, where two
		/// nulls are equal) and compression are compared.
		/// </summary>
		public bool Equals(HarResponseContent other)
		{
			var isEqual = base.Equals(other)
			              && _size.Equals(other._size)
			              && string.Equals(_encoding, other._encoding)
			              && _compression.Equals(other._compression)
				;
			return isEqual;
		}

		#endregion Equality

		#region Randomization

		public const string RandomizeEncodingKey = "HarResponseContent.Encoding";

		public const string RandomizeSizeKey = "HarResponseContent.Size";

		public const string RandomizeCompressionKey = "HarResponseContent.Compression";

		private static readonly RandomizeParameter RandomizeEncoding
			= new EnglishStringRandomizeParameter(RandomizeEncodingKey, 8, 16);

		private static readonly RandomizeParameter RandomizeSize = new RandomizeParameter("HarResponseContent.Size", 10000, 99999);
		private static readonly RandomizeParameter RandomizeCompression = new EnglishStringRandomizeParameter("HarResponseContent.Compression", 0, 1000);

		/// <summary>
		/// Base randomization runs first, then size, compression and encoding are drawn. No Clear
		/// call is made here.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The default parameter draws size from 10000 to 99999.
			_size = RandomizeUtility.RandomLong(parameters, RandomizeSize);
			_compression = RandomizeUtility.RandomLong(parameters, RandomizeCompression);
			Encoding = RandomizeUtility.RandomString(parameters, RandomizeEncoding);
		}

		#endregion Randomization

		// ReSharper disable InconsistentNaming
		internal const string JsonParentKeyContent = "content";
		internal const string JsonParentKeyContentAbbreviated = "co";
		internal const string JsonKeyEncoding = "encoding";
		internal const string JsonKeySize = "size";
		internal const string JsonKeySizeAbbreviated = "sz";
		internal const string JsonKeyCompression = "compression";
		internal const string JsonKeyCompressionAbbreviated = "cm";
		// ReSharper restore InconsistentNaming

		private long _compression;
		private long _size;
		private string _encoding;

		#region IRandomizable Members

		/// <summary>
		/// Resets the base data, then sets size and compression to 0 and encoding to null. Write
		/// then emits size 0 and leaves out the other two keys.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_size = 0L;
			_compression = 0L;
			_encoding = null;
		}

		#endregion IRandomizable Members
	}

	/// <summary>
	/// One script error: line number, error code, message, URL and a repeat count. Errors can be
	/// grouped by line and code through GetKeyString, and the count can then be raised with
	/// IncrementCountRepeats.
	/// </summary>
	public class HarScriptError
		: IEquatable<HarScriptError>
		, IJsonReaderWriter
		, IRandomize
	{
		#region Equality

		/// <summary>
		/// The repeat count is not compared, so two errors that differ only in CountRepeats are
		/// equal.
		/// </summary>
		public bool Equals(HarScriptError other)
		{
			var isEqual = ((_lineNumber == other.LineNumber) && (_errorCode == other.ErrorCode) &&
						   (String.Equals(_errorMessage, other.ErrorMessage)) && (String.Equals(_url, other.Url)))
						  ;
			return isEqual;
		}

		#endregion Equality

		#region Reading and Writing

		/// <summary>
		/// Line number, error code and repeat count are always written. Message and URL are written
		/// only when non-empty, so an empty string comes back as null after a round trip.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			var dictionary = new Dictionary<string, JsonObject>(5);

			dictionary[JsonKeyLineNumber] = new JsonObject(_lineNumber);
			dictionary[JsonKeyErrorCode] = new JsonObject(_errorCode);
			if (!string.IsNullOrEmpty(_errorMessage))
				dictionary[JsonKeyErrorMessage] = new JsonObject(_errorMessage);
			if (!string.IsNullOrEmpty(_url))
				dictionary[JsonKeyUrl] = new JsonObject(_url);
			dictionary[JsonKeyCountRepeats] = new JsonObject(_countRepeats);

			writer = new JsonObject(dictionary);
		}

		/// <summary>
		/// Clear runs first, so any key that is missing or has the wrong JSON type takes the Clear
		/// default. Repeat count defaults to 1 and the other fields to 0 or null.
		/// </summary>
		public void Read(JsonObject reader)
		{
			Clear();

			// Keeps the source object so callers can inspect it later through JsonReader.
			_jsonReader = reader;

			var dictionary = reader.DictionaryObject;
			if (dictionary != null)
			{
				JsonObject jo;

				// Each value is taken only when its JSON type matches: integer for numbers, string
				// for text. Integer values are cast to int.
				if (dictionary.TryGetValue(JsonKeyLineNumber, out jo)
				    && jo.IsInteger)
					_lineNumber = (int)jo.IntegerObject;

				if (dictionary.TryGetValue(JsonKeyErrorCode, out jo)
				    && jo.IsInteger)
					_errorCode = (int)jo.IntegerObject;

				if (dictionary.TryGetValue(JsonKeyErrorMessage, out jo)
				    && jo.IsString)
					_errorMessage = jo.StringObject;

				if (dictionary.TryGetValue(JsonKeyCountRepeats, out jo)
				    && jo.IsInteger)
					_countRepeats = (int)jo.IntegerObject;

				if (dictionary.TryGetValue(JsonKeyUrl, out jo)
				    && jo.IsString)
					_url = jo.StringObject;
			}
		}

		#endregion Reading and Writing

		#region Constructors

		public HarScriptError()
		{
		}

		/// <summary>
		/// The repeat count starts at 0 here, unlike Clear and Read, which give 1 when the key is
		/// absent.
		/// </summary>
		public HarScriptError(int lineNumber, int errorCode, string errorMessage, string url)
		{
			_lineNumber = lineNumber;
			_errorCode = errorCode;
			_errorMessage = errorMessage;
			_url = url;
			_countRepeats = 0;
		}

		#endregion Constructors

		#region Randomization

		private static readonly RandomizeParameter RandomizeLineNumber
			= new RandomizeParameter("HarScriptError.LineNumber", 0, 999);

		private static readonly RandomizeParameter RandomizeErrorCode
			= new RandomizeParameter("HarScriptError.ErrorCode", 0, 99999);
		
		private static readonly RandomizeParameter RandomizeErrorMessage
			= new RandomizeParameter("HarScriptError.ErrorMessage", new[] 
			{
				"The operation is not permitted"
				, "object reference not set to an instance of an object"
				, "whoops"
				, "cannot find the specific file"
				, "Unknown Error"
			});

		private static readonly RandomizeParameter RandomizeCountRepeats
			= new RandomizeParameter("HarScriptError.CountRepeats", 0, 100);

		private static readonly RandomizeParameter RandomizeUrl
			= new RandomizeParameter("HarScriptError.Url", new[] 
			{
				"http://www.monitoring.example"
				, "http://sqa.testlab.example/hawkscheduleserver/monitorservice.svc/web/query"
				, "http://localhost/hawksyntheticpageserver/"
				, "http://www.amazon.com"
				, "http://www.google.com"
			});

		public const string RandomizeLineNumberKey = "HarScriptError.LineNumber";

		public const string RandomizeErrorCodeKey = "HarScriptError.ErrorCode";

		public const string RandomizeErrorMessageKey = "HarScriptError.ErrorMessage";

		public const string RandomizeUrlKey = "HarScriptError.Url";

		public const string RandomizeCountRepeatsKey = "HarScriptError.CountRepeats";

		/// <summary>
		/// Clears first, then draws every field. Line number defaults to 0 to 999, error code to 0
		/// to 99999, and repeat count to 0 to 100. Message and URL come from fixed lists of five
		/// strings each.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			_lineNumber = RandomizeUtility.RandomInt(parameters, RandomizeLineNumber);
			_errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
			_errorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
			_countRepeats = RandomizeUtility.RandomInt(parameters, RandomizeCountRepeats);
			_url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
		}

		#endregion Randomization

		#region Non-IJsonReaderWriter Interface

		public void IncrementCountRepeats()
		{
			_countRepeats++;
		}

		public string GetKeyString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1}", _lineNumber, _errorCode);
		}

		#endregion Non-IJsonReaderWriter Interface

		#region Private Variables
		private int _lineNumber;
		private int _errorCode;
		private string _errorMessage;
		private string _url;
		private int _countRepeats;
		#endregion Private Variables

		#region IJsonReader Properties

		/// <summary>
		/// This is the read from a CSD Dump
		/// </summary>
		public JsonObject JsonReader
		{
			// Set only by Read; it stays null for objects that were built or randomized.
			get { return _jsonReader; }
		}
		#endregion IJsonReader Properties

		#region IJsonReader Private Variables
		private JsonObject _jsonReader;
		#endregion  IJsonReader Private Variables

		#region Properties

		public int LineNumber
		{
			get { return _lineNumber; }
		}

		public int ErrorCode
		{
			get { return _errorCode; }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
		}

		public int CountRepeats
		{
			get { return _countRepeats; }
		}

		public string Url
		{
			get { return _url; }
		}

		#endregion Properties

		// ReSharper disable InconsistentNaming
		internal const string JsonKeyLineNumber = "lineNumber";
		internal const string JsonKeyErrorCode = "errorCode";
		internal const string JsonKeyErrorMessage = "errorMessage";
		internal const string JsonKeyCountRepeats = "countRepeats";
		internal const string JsonKeyUrl = "url";
		// ReSharper restore InconsistentNaming

		public void Clear()
		{
			_lineNumber = 0;
			_errorCode = 0;
			_errorMessage = null;
			_url = null;
			// Repeat count resets to 1, not 0, so an error read without a countRepeats key counts
			// as one occurrence.
			_countRepeats = 1;
		}
	}

	//
	/// <summary>
	/// Container for ScriptError's for Har Converted From CSD's
	/// 
	/// </summary>
	public class HarScriptErrorContainer
		: IEquatable<HarScriptErrorContainer>
		, IJsonReaderWriter
		, IRandomize
	{
		#region Equality

		/// <summary>
		/// Counts must match first. Then errors are compared pairwise in list order, stopping at
		/// the first mismatch. Two empty containers are equal.
		/// </summary>
		public bool Equals(HarScriptErrorContainer other)
		{
			var isEqual = (Count.Equals(other.Count));
			int count = Count;
			if (isEqual && (0 < count))
			{
				for (int i = 0; i < count; i++)
				{
					isEqual = _scriptErrors[i].Equals(other._scriptErrors[i]);
					if (!isEqual)
						break;
				}
			}
			return isEqual;
		}

		#endregion Equality

		#region Reading and Writing

		// ReSharper disable InconsistentNaming
		internal const string JsonParentKeyScriptErrors = "scriptErrors";
		// ReSharper restore InconsistentNaming

		public void Write(out JsonObject writer)
		{
			// The whole list is written as one JSON array object, each element through its own
			// Write.
			writer = JsonObject.ConvertListToJsonObject(_scriptErrors);
		}

		public void Read(JsonObject reader)
		{
			// The list field is passed by reference so the helper can fill it or replace it with a
			// new list.
			JsonObject.ConvertJsonObjectToList(reader, ref _scriptErrors);
		}

		#endregion Reading and Writing

		#region Randomization

		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter("HarScriptErrorContainer.Count", 1, 50);
		
		public const string RandomizeCountKey = "HarScriptErrorContainer.Count";

		/// <summary>
		/// Empties the list, then draws a count that defaults to 1 to 50 and fills the list with
		/// that many random errors.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			var count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			if (0 < count)
				RandomizeUtility.RandomizeList(ref _scriptErrors, count, true);
		}

		#endregion Randomization

		#region Properties

		public int Count
		{
			get { return _scriptErrors.Count; }
		}

		/// <summary>
		/// Returns the live list, so changes made through it change this container directly.
		/// </summary>
		public IList<HarScriptError> Data
		{
			get { return _scriptErrors; }
		}

		/// <summary>
		/// Read-only indexer. An index outside 0 to Count-1 throws as List indexing does.
		/// </summary>
		public HarScriptError this[int index]
		{
			get { return _scriptErrors[index]; }
		}

		#endregion Properties

		#region Private Variables
		/// <summary>
		/// Created at field initialization so Count, Clear and Equals never see a null list.
		/// </summary>
		private List<HarScriptError> _scriptErrors = new List<HarScriptError>();
		#endregion Private Variables

		public void Clear()
		{
			_scriptErrors.Clear();
		}
	}

    //
	//
	// ********  Timings  ********
	//
	//

	public class HarTimings
		: IEquatable<HarTimings>
		, IJsonReaderWriter
		, IRandomize
	{
		#region Functions

		/// <summary>
		/// Convert the timings used in an old synthetic node to a Har Node
		/// </summary>
		/// <param name="timing"> </param>
		/// <returns></returns>
		public static int ConvertTimingToSyntheticNodeTiming(int? timing)
		{
			// A nullable timing uses the allowMinusOne mode, like the int overload.
			return ConvertTimingToSyntheticNodeTiming(timing, true);
		}

		/// <summary>
		/// A null timing gives 0 whatever the mode. Otherwise the int overload decides.
		/// </summary>
		public static int ConvertTimingToSyntheticNodeTiming(int? timing, bool allowMinusOne)
		{
			var result = 0;
			if (timing.HasValue)
				result = ConvertTimingToSyntheticNodeTiming(timing.Value, allowMinusOne);
			return result;
		}

		/// <summary>
		/// Convert the timings from an old synthetic node to a Har Node
		/// </summary>
		/// <param name="timing"></param>
		/// <returns></returns>
		public static int ConvertTimingToSyntheticNodeTiming(int timing)
		{
			return ConvertTimingToSyntheticNodeTiming(timing, true);
		}

		/// <summary>
		/// With allowMinusOne, a positive timing is returned as is, 0 becomes -1, and a negative
		/// timing becomes 0. Without it, only positive timings pass and everything else gives 0.
		/// For example, timing 0 gives -1 in the first mode and 0 in the second.
		/// </summary>
		public static int ConvertTimingToSyntheticNodeTiming(int timing, bool allowMinusOne)
		{
			var result = 0;
			if (allowMinusOne)
			{
				if (timing >= 0)
					result = (timing > 0) ? timing : -1;
			}
			else if (timing > 0)
			{
				// Without allowMinusOne the result is never negative.
				result = timing;
			}
			return result;
		}

		#endregion Functions

		#region Reading and Writing

		// ReSharper disable InconsistentNaming
		internal const string JsonParentKeyTimings = "timings";
		internal const string JsonParentKeyTimingsAbbreviated = "ti";
		internal const string JsonKeyBlocked = "blocked";
		internal const string JsonKeyBlockedAbbreviated = "b";
		internal const string JsonKeyDns = "dns";
		internal const string JsonKeyDnsAbbreviated = "d";
		internal const string JsonKeyConnect = "connect";
		internal const string JsonKeyConnectAbbreviated = "c";
		internal const string JsonKeySend = "send";
		internal const string JsonKeySendAbbreviated = "s";
		internal const string JsonKeyWait = "wait";
		internal const string JsonKeyWaitAbbreivated = "w";
		internal const string JsonKeyReceive = "receive";
		internal const string JsonKeyReceiveAbbreviated = "r";
		internal const string JsonKeySsl = "ssl";
		internal const string JsonKeySslAbbreviated = "l";
		// ReSharper restore InconsistentNaming

		public void Write(out JsonObject writer)
		{
			// Only phases that have a value are written, and always under full key names. A null
			// phase is simply absent.
			var dictionary = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(dictionary);

			if (_blocked.HasValue)
				dictionary[JsonKeyBlocked] = new JsonObject(_blocked.Value);
			if (_dns.HasValue)
				dictionary[JsonKeyDns] = new JsonObject(_dns.Value);
			if (_connect.HasValue)
				dictionary[JsonKeyConnect] = new JsonObject(_connect.Value);
			if (_send.HasValue)
				dictionary[JsonKeySend] = new JsonObject(_send.Value);
			if (_wait.HasValue)
				dictionary[JsonKeyWait] = new JsonObject(_wait.Value);
			if (_receive.HasValue)
				dictionary[JsonKeyReceive] = new JsonObject(_receive.Value);
			if (_ssl.HasValue)
				dictionary[JsonKeySsl] = new JsonObject(_ssl.Value);
		}

		public void Read(JsonObject reader)
		{
			// Clear runs first, so every phase not found below stays null.
			Clear();

			var dictionary = reader.DictionaryObject;
			if (dictionary != null)
			{
				JsonObject jo;
				// The short key is tried before the full key. A stored value of 0 is skipped,
				// which leaves the phase null, so a written 0 reads back as no value.
				if ((dictionary.TryGetValue(JsonKeyBlockedAbbreviated, out jo) || dictionary.TryGetValue(JsonKeyBlocked, out jo))
				    && jo.IntegerObject != 0)
				{
					_blocked = (int)jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeyDnsAbbreviated, out jo) || dictionary.TryGetValue(JsonKeyDns, out jo))
				    && jo.IntegerObject != 0)
				{
					_dns = (int)jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeyConnectAbbreviated, out jo) || dictionary.TryGetValue(JsonKeyConnect, out jo))
				    && jo.IntegerObject != 0)
				{
					_connect = (int) jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeySendAbbreviated, out jo) || dictionary.TryGetValue(JsonKeySend, out jo))
				    && jo.IntegerObject != 0)
				{
					_send = (int) jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeyWaitAbbreivated, out jo) || dictionary.TryGetValue(JsonKeyWait, out jo))
				    && jo.IntegerObject != 0)
				{
					_wait = (int) jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeyReceiveAbbreviated, out jo) || dictionary.TryGetValue(JsonKeyReceive, out jo))
				    && jo.IntegerObject != 0)
				{
					_receive = (int) jo.IntegerObject;
				}
				if ((dictionary.TryGetValue(JsonKeySslAbbreviated, out jo) || dictionary.TryGetValue(JsonKeySsl, out jo))
				    && jo.IntegerObject != 0)
				{
					_ssl = (int) jo.IntegerObject;
				}
			}
		}

		#endregion Reading and Writing

		#region Generated Properties

		public int? Blocked
		{
			get { return _blocked; }
			set { _blocked = value; }
		}

		/// <summary>
		/// Each ...MSec property converts its nullable phase with allowMinusOne. Null gives 0, 0
		/// gives -1, and a negative value gives 0.
		/// </summary>
		public int BlockedTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_blocked); }
		}

		public int? Dns
		{
			get { return _dns; }
			set { _dns = value; }
		}

		public int DnsTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_dns); }
		}

		public int? Connect
		{
			get { return _connect; }
			set { _connect = value; }
		}

		public int ConnectTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_connect); }
		}

		public int? Send
		{
			get { return _send; }
			set { _send = value; }
		}

		public int SendTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_send); }
		}

		public int? Wait
		{
			get { return _wait; }
			set { _wait = value; }
		}

		public int WaitTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_wait); }
		}

		public int? Receive
		{
			get { return _receive; }
			set { _receive = value; }
		}

		public int ReceiveTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_receive); }
		}

		public int? Ssl
		{
			get { return _ssl; }
			set { _ssl = value; }
		}

		public int SslTimeMSec
		{
			get { return ConvertTimingToSyntheticNodeTiming(_ssl); }
		}

		/// <summary>
		/// Sums all seven converted phases. For example, blocked 0, dns 5 and the rest null give -1
		/// + 5 + 0 = 4, so a total can be lower than the sum of the raw values.
		/// </summary>
		public int TotalTimeMSec
		{
			get
			{
				return ((BlockedTimeMSec + DnsTimeMSec + ConnectTimeMSec + SslTimeMSec + SendTimeMSec + WaitTimeMSec +
						 ReceiveTimeMSec));
			}
		}

		#endregion Generated Properties

		/// <summary>
		/// Null means the phase has no value. Read also maps a stored 0 to null.
		/// </summary>
		private int? _blocked;
		private int? _dns;
		private int? _connect;
		private int? _send;
		private int? _wait;
		private int? _receive;
		private int? _ssl;

		#region Constructors

		public HarTimings()
		{
		}

		/// <summary>
		/// Takes ssl fourth, before send, which differs from the order of the fields and
		/// properties. Positional callers must follow this signature.
		/// </summary>
		public HarTimings(int? blocked, int? dns, int? connect, int? ssl, int? send, int? wait, int? receive)
		{
			_blocked = blocked;
			_dns = dns;
			_connect = connect;
			_ssl = ssl;
			_send = send;
			_wait = wait;
			_receive = receive;
		}

		#endregion Constructors

		#region Equality

		/// <summary>
		/// Null and 0 compare as equal for every phase because GetValueOrDefault turns null into 0.
		/// This matches Read, which turns a stored 0 into null.
		/// </summary>
		public bool Equals(HarTimings other)
		{
			var isEqual = _blocked.GetValueOrDefault().Equals(other._blocked.GetValueOrDefault())
			              && _dns.GetValueOrDefault().Equals(other._dns.GetValueOrDefault())
			              && _connect.GetValueOrDefault().Equals(other._connect.GetValueOrDefault())
			              && _send.GetValueOrDefault().Equals(other._send.GetValueOrDefault())
			              && _wait.GetValueOrDefault().Equals(other._wait.GetValueOrDefault())
			              && _receive.GetValueOrDefault().Equals(other._receive.GetValueOrDefault()) 
									&& _ssl.GetValueOrDefault().Equals(other._ssl.GetValueOrDefault())
			              ;

			return isEqual;
		}

		#endregion Equality

		#region Generated Randomize

		private static readonly RandomizeParameter RandomizeHasValue = new BooleanRandomizeParameter("HarTimings.HasValue");
		private static readonly RandomizeParameter RandomizeBlocked = new RandomizeParameter("HarTimings.Blocked", -1, 1000);
		private static readonly RandomizeParameter RandomizeDns = new RandomizeParameter("HarTimings.Dns", -1, 10000);
		private static readonly RandomizeParameter RandomizeConnect = new RandomizeParameter("HarTimings.Connect", -1, 30000);
		private static readonly RandomizeParameter RandomizeSend = new RandomizeParameter("HarTimings.Send", 0, 1000);
		private static readonly RandomizeParameter RandomizeWait = new RandomizeParameter("HarTimings.Wait", 0, 10000);
		private static readonly RandomizeParameter RandomizeReceive = new RandomizeParameter("HarTimings.Receive", 0, 20000);
		private static readonly RandomizeParameter RandomizeSsl = new RandomizeParameter("HarTimings.Ssl", -1, 10000);

		public const string RandomizeHasValueKey = "HarTimings.HasValue";

		public const string RandomizeBlockedKey = "HarTimings.Blocked";

		public const string RandomizeDnsKey = "HarTimings.Dns";

		public const string RandomizeConnectKey = "HarTimings.Connect";

		public const string RandomizeSendKey = "HarTimings.Send";

		public const string RandomizeWaitKey = "HarTimings.Wait";

		public const string RandomizeReceiveKey = "HarTimings.Receive";

		public const string RandomizeSslKey = "HarTimings.Ssl";

		/// <summary>
		/// Each phase independently either stays null or gets a drawn value, with a separate
		/// boolean draw per phase from the shared HasValue parameter.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			// Blocked, dns, connect and ssl default to ranges starting at -1. Send, wait and
			// receive default to ranges starting at 0.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_blocked = RandomizeUtility.RandomInt(parameters, RandomizeBlocked);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_dns = RandomizeUtility.RandomInt(parameters, RandomizeDns);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_connect = RandomizeUtility.RandomInt(parameters, RandomizeConnect);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_ssl = RandomizeUtility.RandomInt(parameters, RandomizeSsl);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_send = RandomizeUtility.RandomInt(parameters, RandomizeSend);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_wait = RandomizeUtility.RandomInt(parameters, RandomizeWait);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
				_receive = RandomizeUtility.RandomInt(parameters, RandomizeReceive);
		}

		#endregion Generated Randomization

		/// <summary>
		/// Sets every phase to null. Write then produces an empty object and every ...MSec property
		/// returns 0.
		/// </summary>
		public void Clear()
		{
			_blocked = null;
			_dns = null;
			_connect = null;
			_send = null;
			_wait = null;
			_receive = null;
			_ssl = null;
		}
	}
}
