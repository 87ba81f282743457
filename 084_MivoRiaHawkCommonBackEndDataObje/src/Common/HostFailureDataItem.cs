#if NETCOREAPP3_1_OR_GREATER
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	[Serializable]
	[CPDataContract(42)]
	[DataContract]
	public class HostFailureDataItem : BaseVersionedData, ICloneable, IEquatable<HostFailureDataItem>, IJsonReaderWriter, IKey, IRandomize
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "HostFailureDataItem";

		public enum FailureType { Dns, Connection, Ssl, Wait, Response, SystemLimit, Other, Timeout };

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCountErrorCodesKey = ClassName + ".CountErrorCodes";
		public const string RandomizeCounterKey = ClassName+ ".Counter";
		public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

		public static readonly Dictionary<string, FailureType> DictionaryHostFailureAcronymToType;

		// The protocol buffers allow the byte value of 0.
		// We need to store the value of "0" for the counter.
		// To avoid shifting from 0-255 to 1-256 (which can confuse different values)
		// Simply limit the max to 255 and the byte counter will allow that.
		public const int MaxErrorCodes = 255;

		private const int JsonSize = 3;	// number of array elements for JSON serialization

		private static readonly RandomizeParameter RandomizeCountErrorCodes = new RandomizeParameter(RandomizeCountErrorCodesKey, 1, 5);
		private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 10);
		private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 50001, 50022);
		
		private const string JsonKeyHost = "H";
		private const string JsonKeyErrorCodes = "EC";

		private const byte ByteKeyHost = 1;
		private const byte ByteKeyErrorCodes = 2;

		private UrlCompact _host;
		private Dictionary<ushort, byte> _dictionaryErrorCodes;

		[CPMember(ByteKeyHost, JsonKey = JsonKeyHost, IsNullable = false)]
		[DataMember]
		public UrlCompact Host
		{
			get { return _host; }
			set { if (value != null) _host = value; }
		}

        public byte CountErrorCodes => (byte)_dictionaryErrorCodes.Count;

        [CPMember(ByteKeyErrorCodes, JsonKey = JsonKeyErrorCodes, Max = MaxErrorCodes)]
		[DataMember]
		public Dictionary<ushort, byte> DictionaryErrorCodes
		{
			get { return _dictionaryErrorCodes; }
			set { if (value != null) _dictionaryErrorCodes = value; else _dictionaryErrorCodes.Clear(); }
		}

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => KeyString;

        public string KeyString => _host.ToString();

		static HostFailureDataItem()
		{
			int maxValues = AlertUtility.HostFailureTypeAcronyms.Length;
			DictionaryHostFailureAcronymToType = new Dictionary<string, FailureType>(1 + (2 * maxValues));
			for (int byteValue = 0; byteValue < maxValues; byteValue++)
			{
				DictionaryHostFailureAcronymToType[AlertUtility.HostFailureTypeAcronyms[byteValue]] = (FailureType)byteValue;
			}
		}

		public HostFailureDataItem()
		{
			_host = new UrlCompact();
			_dictionaryErrorCodes = new Dictionary<ushort, byte>();
		}

		public HostFailureDataItem(UrlCompact host)
		{
			if (host == null) throw new ArgumentNullException(nameof(host));
			_host = host;
			_dictionaryErrorCodes = new Dictionary<ushort, byte>();
		}

		public HostFailureDataItem(HostFailureDataItem copyFrom)
		{
			_host = (UrlCompact)copyFrom._host.Clone();
			_dictionaryErrorCodes = new Dictionary<ushort, byte>(1 + copyFrom.CountErrorCodes);
			foreach (var pair in copyFrom._dictionaryErrorCodes)
			{
				_dictionaryErrorCodes.Add(pair.Key, pair.Value);
			}
		}

		private static void IncrementFailureTypeCount(FailureType failureType, IDictionary<FailureType, int> dictionaryFailureTypes, byte counter)
		{
			dictionaryFailureTypes.TryGetValue(failureType, out var counterValue);
			dictionaryFailureTypes[failureType] = counterValue + counter;
		}

		public object Clone()
		{
			return new HostFailureDataItem(this);
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			string details = GetFailureTypeDetails();

			builder.AppendFormat(CultureInfo.InvariantCulture, "{0}", _host);
			if (0 < details.Length) builder.AppendFormat(CultureInfo.InvariantCulture, " ({0})", details);

			return builder.ToString();
		}

		public bool Equals(HostFailureDataItem other)
		{
			bool result = (_host.Equals(other._host) && CountErrorCodes.Equals(other.CountErrorCodes));

			if (result)
			{
				byte counterOther;
				foreach (KeyValuePair<ushort, byte> pairThis in _dictionaryErrorCodes)
				{
					result = (other._dictionaryErrorCodes.TryGetValue(pairThis.Key, out counterOther) && pairThis.Value.Equals(counterOther));
					if (!result) break;
				}
			}
			return result;
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			_host.Write(writer);
			byte count = CountErrorCodes;
			writer.Write(count);
			foreach (var pair in _dictionaryErrorCodes)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value);
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			_host.Read(reader);
			byte count = reader.ReadByte();
			_dictionaryErrorCodes.Clear();
			for (byte byteCounter = 0; byteCounter < count; byteCounter++)
			{
				_dictionaryErrorCodes[reader.ReadUInt16()] = reader.ReadByte();
			}
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Write(out JsonObject writer)
		{
			List<JsonObject> listJson = new List<JsonObject>(JsonSize);

			listJson.Add(new JsonObject(Version));

			listJson.Add(JsonObject.ConvertObjectToJsonObject<UrlCompact>(_host));

			Dictionary<string, JsonObject> dictionaryJson = new Dictionary<string, JsonObject>(1 + CountErrorCodes);
			foreach (KeyValuePair<ushort, byte> pairThis in _dictionaryErrorCodes)
			{
				dictionaryJson.Add(pairThis.Key.ToString(CultureInfo.InvariantCulture), new JsonObject((byte)pairThis.Value));
			}
			listJson.Add(new JsonObject(dictionaryJson));
			writer = new JsonObject(listJson);
		}

		public void Read(JsonObject reader)
		{
			reader.ValidateArray(JsonSize);
			IList<JsonObject> listJson = reader.ArrayObject;
			
			// List elements are processed in the order they are written in the public Write method.
			int currentIndex = 0;

			Version = (byte)listJson[currentIndex++].IntegerObject;

			JsonObject.ConvertJsonObjectToObject<UrlCompact>(listJson[currentIndex++], ref _host);
			
			_dictionaryErrorCodes.Clear();
			IDictionary<string, JsonObject> dictionaryJson = listJson[currentIndex++].DictionaryObject;
			foreach (KeyValuePair<string, JsonObject> pairThisJson in dictionaryJson)
			{
				if ((_dictionaryErrorCodes.Count < MaxErrorCodes) && ushort.TryParse(pairThisJson.Key, out var newKey))
				{
					_dictionaryErrorCodes[newKey] = (byte)pairThisJson.Value.IntegerObject;
				}
			}
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			base.Write(writer);
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			
			builder.AddEntry(JsonKeyHost, _host);
			
			Dictionary<string, JsonObject> dictionaryJson = new Dictionary<string, JsonObject>(1 + CountErrorCodes);
			foreach (KeyValuePair<ushort, byte> pairThis in _dictionaryErrorCodes)
			{
				dictionaryJson.Add(pairThis.Key.ToString(CultureInfo.InvariantCulture), new JsonObject((byte)pairThis.Value));
			}
			builder.AddEntry(JsonKeyErrorCodes, dictionaryJson);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);
			JsonDeserializer deserializer = new JsonDeserializer(reader);

			_host = deserializer.Get<UrlCompact>(JsonKeyHost);

			_dictionaryErrorCodes.Clear();
			if (reader.TryGetValue(JsonKeyErrorCodes, out var jsonErrorCodes) && jsonErrorCodes.IsDictionary)
			{
				IDictionary<string, JsonObject> dictionaryJson = jsonErrorCodes.DictionaryObject;
				foreach (KeyValuePair<string, JsonObject> pairThisJson in dictionaryJson)
				{
					if ((_dictionaryErrorCodes.Count < MaxErrorCodes) && ushort.TryParse(pairThisJson.Key, out var newKey))
					{
						_dictionaryErrorCodes[newKey] = (byte)pairThisJson.Value.IntegerObject;
					}
				}
			}
		}

		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter builder = new HtmlWriter();
			builder.Table().Tr().Th("Host").Th("Errors").TrEnd();
			return builder.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter builder = new HtmlWriter();
			builder.Tr().Td(_host).Td();

			byte counter = CountErrorCodes;
			if (0 < counter)
			{
				builder.Table().Tr().Th("Error-Code").Th("Counter").TrEnd();
				foreach (KeyValuePair<ushort, byte> pairThis in _dictionaryErrorCodes)
				{
					builder.Tr().Td(pairThis.Key).Td(pairThis.Value).TrEnd();
				}
				builder.TableEnd();
			}
			else
			{
				builder.Space();
			}
			builder.TdEnd().TrEnd();

			return builder.ToString();
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			_host.Randomize(parameters);
			byte numberErrorCodes = RandomizeUtility.RandomByte(parameters, RandomizeCountErrorCodes);
			_dictionaryErrorCodes.Clear();
			while (_dictionaryErrorCodes.Count < numberErrorCodes)
			{
				ushort key = RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
				byte value = RandomizeUtility.RandomByte(parameters, RandomizeCounter);
				_dictionaryErrorCodes[key] = value;
			}
		}

		public override void ValidateVersion()
		{
			base.ValidateVersion();
			if (_host != null) _host.ValidateVersion();
		}

		public IDictionary<FailureType, int> GetFailureTypeDictionary()
		{
			Dictionary<FailureType, int> dictionaryFailureTypes = new Dictionary<FailureType, int>(1 + CountErrorCodes);
			SyntheticNodeWaterfallMetric metric = new SyntheticNodeWaterfallMetric();
			foreach (KeyValuePair<ushort, byte> pair in _dictionaryErrorCodes)
			{
				metric.ErrorCode = pair.Key;
				var counter = pair.Value;
				if (metric.IsDnsError) IncrementFailureTypeCount(FailureType.Dns, dictionaryFailureTypes, counter);
				else if (metric.IsConnectionError) IncrementFailureTypeCount(FailureType.Connection, dictionaryFailureTypes, counter);
				else if (metric.IsSslError) IncrementFailureTypeCount(FailureType.Ssl, dictionaryFailureTypes, counter);
				else if (metric.IsNoResponseError) IncrementFailureTypeCount(FailureType.Wait, dictionaryFailureTypes, counter);
				else if (metric.IsResponseError) IncrementFailureTypeCount(FailureType.Response, dictionaryFailureTypes, counter);
				else if (metric.IsTimeoutError) IncrementFailureTypeCount(FailureType.Timeout, dictionaryFailureTypes, counter);
				else if (metric.IsObjectContentSystemError) IncrementFailureTypeCount(FailureType.SystemLimit, dictionaryFailureTypes, counter);
				else IncrementFailureTypeCount(FailureType.Other, dictionaryFailureTypes, counter);
			}
			return dictionaryFailureTypes;
		}

		public int GetTotalErrorCount()
		{
			int totalErrors = 0;
			foreach (KeyValuePair<ushort, byte> pair in _dictionaryErrorCodes)
			{
				totalErrors += pair.Value;
			}
			return totalErrors;
		}
		
		public string GetFailureTypeDetails()
		{
			StringBuilder builder = new StringBuilder();
			IDictionary<FailureType, int> dictionaryFailureTypes = GetFailureTypeDictionary();
			if (0 < dictionaryFailureTypes.Count)
			{
				int counter = 0;
				foreach (KeyValuePair<FailureType, int> pair in dictionaryFailureTypes)
				{
					if (0 < counter++) builder.Append(",");
					builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", AlertUtility.HostFailureTypeAcronyms[(int)pair.Key], pair.Value);
				}
			}
			return builder.ToString();
		}

		public bool Add(ushort errorCode)
		{
			return Add(errorCode, 1);	// increment by 1 by default
		}
		
		public bool Add(ushort errorCode, byte increment)
		{
			bool result = true;
			if (!_dictionaryErrorCodes.TryGetValue(errorCode, out var counter)) // does not already exist
			{
				if (_dictionaryErrorCodes.Count < MaxErrorCodes) _dictionaryErrorCodes[errorCode] = increment;
				else result = false;
			}
			else if (counter < MaxErrorCodes)	// exists, but is not at its max, so increment it
			{
				_dictionaryErrorCodes[errorCode] = (byte)Math.Min(MaxErrorCodes, counter + increment);
			}
			else	// exists and is at its max, so it is considered full
			{
				result = false;
			}
			return result;
		}

		public void Merge(HostFailureDataItem dataItem)
		{
			foreach (KeyValuePair<ushort, byte> pair in dataItem._dictionaryErrorCodes)
			{
				Add(pair.Key, pair.Value);
			}
		}
	}
}
#endif
