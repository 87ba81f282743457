/*
 * Holds one DNS trace response: a query record plus three optional lists of answer-shaped records
 * (answers, authorities, additionals), each capped at 255 entries. The same fields move through a
 * versioned binary format, a positional JSON array, a keyed JSON dictionary, HTML monitor output
 * and tab-indented text, and each pair of Write and Read methods must visit the fields in the same
 * order. Lists stay null until something fills them, and every count property maps null to 0, so
 * callers test counts rather than lists. AreAnswersTheSame compares two responses without regard
 * to record order, and GetAssociatedAnswer addresses answers and authorities as one combined index
 * range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {

	[CPDataContract(54)]
	[DataContract]
	[Serializable]
	public class DnsTraceResponseData : BaseVersionedData, ICloneable, IEquatable<DnsTraceResponseData>, IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize {

		#region private data items

		/// <summary>
		/// Write, Read, Clear and ToStringTabbed dereference _query without a null check; both
		/// constructors create it and the Query setter refuses null.
		/// </summary>
		private DnsTraceResponseRecordQuery _query;
		/// <summary>
		/// Null means no records; the copy constructor and Clear both leave null here rather than
		/// an empty list.
		/// </summary>
		private List<DnsTraceResponseRecordAnswer> _listAnswers;
		private List<DnsTraceResponseRecordAnswer> _listAuthorities;
		private List<DnsTraceResponseRecordAnswer> _listAdditionals;

		#endregion

		#region Properties

		/// <summary>
		/// Each count maps a null list to 0, so after Clear all three counts return 0.
		/// </summary>
		public int CountAdditionals { get { return null != _listAdditionals ? _listAdditionals.Count : 0; } }

		public int CountAnswers { get { return null != _listAnswers ? _listAnswers.Count : 0; } }

		public int CountAuthorities { get { return null != _listAuthorities ? _listAuthorities.Count : 0; } }

		/// <summary>
		/// True when any of the three lists holds a record; the query alone does not count, so a
		/// response with only a query reports false.
		/// </summary>
		public bool HasData { get { return (0 < CountAnswers || 0 < CountAuthorities || 0 < CountAdditionals); } }

		#endregion

		#region Monitor properties

		#region Json properties

		[DataMember]
		[CPMember(1, JsonKey = JsonKeyQuery, IsNullable = false)]
		public DnsTraceResponseRecordQuery Query {
			get { return _query; }
			// Assigning null is ignored and the previous query is kept.
			set { if (null != value)_query = value; }
		}

		/// <summary>
		/// The ordinals 1 to 4 on these members follow the field order used by the binary and JSON
		/// writers, and Max carries the same MaxAnswers limit.
		/// </summary>
		[DataMember]
		[CPMember(4, JsonKey = JsonKeyAdditionals, Max = (ulong)MaxAnswers)]
		public List<DnsTraceResponseRecordAnswer> ListAdditionals {
			get { return _listAdditionals; }
			set { _listAdditionals = value; }
		}

		[DataMember]
		[CPMember(2, JsonKey = JsonKeyAnswers, Max = (ulong)MaxAnswers)]
		public List<DnsTraceResponseRecordAnswer> ListAnswers {
			get { return _listAnswers; }
			set { _listAnswers = value; }
		}

		[DataMember]
		[CPMember(3, JsonKey = JsonKeyAuthorities, Max = (ulong)MaxAnswers)]
		public List<DnsTraceResponseRecordAnswer> ListAuthorities {
			get { return _listAuthorities; }
			set { _listAuthorities = value; }
		}

		#endregion

		/// <summary>
		/// Returns JsonSizeV1, because version 1 is the only layout defined here.
		/// </summary>
		public int JsonSize { get { return JsonSizeV1; } }

		#endregion

		#region Version numbers

		public const byte CurrentVersionValue = 1;
		public override byte CurrentVersion => CurrentVersionValue;

		#endregion

		#region Constructors

		public DnsTraceResponseData() {
			_query = new DnsTraceResponseRecordQuery();
		}
		/// <summary>
		/// Deep copy: the query and every record go through their own copy constructors, so the
		/// clone shares no record objects with the source. A source list that is null or empty
		/// gives a null list here.
		/// </summary>
		public DnsTraceResponseData(DnsTraceResponseData copyFrom) : base(copyFrom) {
			_query = new DnsTraceResponseRecordQuery(copyFrom._query);
			if (0 < copyFrom.CountAnswers) {
				_listAnswers = new List<DnsTraceResponseRecordAnswer>(copyFrom.CountAnswers);
				foreach (DnsTraceResponseRecordAnswer answer in copyFrom._listAnswers) {
					_listAnswers.Add(new DnsTraceResponseRecordAnswer(answer));
				}
			}
			if (0 < copyFrom.CountAuthorities) {
				_listAuthorities = new List<DnsTraceResponseRecordAnswer>(copyFrom.CountAuthorities);
				foreach (DnsTraceResponseRecordAnswer answer in copyFrom._listAuthorities) {
					_listAuthorities.Add(new DnsTraceResponseRecordAnswer(answer));
				}
			}
			if (0 < copyFrom.CountAdditionals) {
				_listAdditionals = new List<DnsTraceResponseRecordAnswer>(copyFrom.CountAdditionals);
				foreach (DnsTraceResponseRecordAnswer answer in copyFrom._listAdditionals) {
					_listAdditionals.Add(new DnsTraceResponseRecordAnswer(answer));
				}
			}
		}

		#endregion

		#region Randomize data

		public const string RandomizeVersionKey = ClassName + ".Version";
		/// <summary>
		/// The default randomized version is CurrentVersionValue; GetVersionParameters builds a
		/// parameter set for a chosen version under RandomizeVersionKey.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public const string RandomizeCountAnswersKey = ClassName + ".CountAnswers";
		/// <summary>
		/// Random list sizes are drawn from parameters bounded by 0 and 5.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountAnswers = new RandomizeParameter(RandomizeCountAnswersKey, 0, 5);

		public const string RandomizeCountAuthoritiesKey = ClassName + ".CountAuthorities";
		private static readonly RandomizeParameter RandomizeCountAuthorities = new RandomizeParameter(RandomizeCountAuthoritiesKey, 0, 5);

		#endregion

		#region IClone

		public override string ToString() { return ToStringTabbed(0); }
		public object Clone() { return new DnsTraceResponseData(this); }

		#endregion

		#region Binary Serialization

		private const byte ByteKeyQuery = 1;
		private const byte ByteKeyAnswers = 2;
		private const byte ByteKeyAuthorities = 3;
		private const byte ByteKeyAdditionals = 4;

		/// <summary>
		/// Order is base data, query, answers, authorities, additionals, then an end-of-record
		/// marker; Read consumes them in the same order, so any reordering or insertion must change
		/// both methods.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			_query.Write(writer);
			BinaryFileUtility.WriteCollection2(writer, _listAnswers);
			BinaryFileUtility.WriteCollection2(writer, _listAuthorities);
			BinaryFileUtility.WriteCollection2(writer, _listAdditionals);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Reads into the existing _query instance and passes each list field by ref so ReadList2
		/// can set it.
		/// </summary>
		public override void Read(BinaryReader reader) {
			base.Read(reader);
			_query.Read(reader);
			BinaryFileUtility.ReadList2(reader, ref _listAnswers);
			BinaryFileUtility.ReadList2(reader, ref _listAuthorities);
			BinaryFileUtility.ReadList2(reader, ref _listAdditionals);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion

		#region Json Serialization

		public const string ClassName = nameof(DnsTraceResponseData);

		private const int JsonSizeV1 = 5;

		/// <summary>
		/// Cap for each of the three lists, enforced by the Add methods, both JSON readers and the
		/// Max attribute values.
		/// </summary>
		private const int MaxAnswers = 255;

		private const string JsonKeyQuery = "Q";
		private const string JsonKeyAnswers = "ANS";
		private const string JsonKeyAuthorities = "AUT";
		private const string JsonKeyAdditionals = "ADD";

		/// <summary>
		/// Positional array: index 0 is Version, 1 the query, and 2 to 4 the answers, authorities
		/// and additionals; Read(JsonObject) depends on these exact positions.
		/// </summary>
		public void Write(out JsonObject writer) {
			List<JsonObject> list = new List<JsonObject>(JsonSize);
			list.Add(new JsonObject(Version));
			list.Add(JsonObject.ConvertObjectToJsonObject(_query));
			list.Add(JsonObject.ConvertListToJsonObject(_listAnswers));
			list.Add(JsonObject.ConvertListToJsonObject(_listAuthorities));
			list.Add(JsonObject.ConvertListToJsonObject(_listAdditionals));
			writer = new JsonObject(list);
		}

		/// <summary>
		/// Checks the array against JsonSizeV1 before reading the version, then reads the remaining
		/// slots by position.
		/// </summary>
		public void Read(JsonObject reader) {
			reader.ValidateArray(JsonSizeV1);
			var list = reader.ArrayObject;
			int index = 0;
			Version = (byte)list[index++].IntegerObject;
			reader.ValidateArray(JsonSize);
			JsonObject.ConvertJsonObjectToObject(list[index++], ref _query);
			JsonObject.ConvertJsonObjectToList(list[index++], ref _listAnswers);
			JsonObject.ConvertJsonObjectToList(list[index++], ref _listAuthorities);
			JsonObject.ConvertJsonObjectToList(list[index++], ref _listAdditionals);
			// Lists longer than MaxAnswers keep only their first 255 entries; for example 300
			// answers lose indexes 255 through 299.
			if ( MaxAnswers < CountAnswers) _listAnswers.RemoveRange(MaxAnswers, _listAnswers.Count - MaxAnswers);
			if ( MaxAnswers < CountAuthorities) _listAuthorities.RemoveRange(MaxAnswers, _listAuthorities.Count - MaxAnswers);
			if ( MaxAnswers < CountAdditionals) _listAdditionals.RemoveRange(MaxAnswers, _listAdditionals.Count - MaxAnswers);
		}

		/// <summary>
		/// Keyed form: base fields first, then one entry for each short key.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer) {
			base.Write(writer);
			new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyQuery, _query)
				.AddEntry(JsonKeyAnswers, _listAnswers)
				.AddEntry(JsonKeyAuthorities, _listAuthorities)
				.AddEntry(JsonKeyAdditionals, _listAdditionals)
				;
		}
		public override void Read(IDictionary<string, JsonObject> reader) {
			base.Read(reader);
			var d = new JsonDeserializer(reader);
			DnsTraceResponseRecordQuery obj;
			obj = d.Get(JsonKeyQuery, (DnsTraceResponseRecordQuery)null);
			// A missing or null query entry clears the existing query instead of replacing it, so
			// _query stays non-null.
			if (null != obj) _query = obj; else _query.Clear();
			// A missing key gives the null default list, and MaxAnswers is passed as the length
			// bound for each list.
			d.GetListWithObjects(JsonKeyAnswers, out _listAnswers, default(List<DnsTraceResponseRecordAnswer>), MaxAnswers);
			d.GetListWithObjects(JsonKeyAuthorities, out _listAuthorities, default(List<DnsTraceResponseRecordAnswer>), MaxAnswers);
			d.GetListWithObjects(JsonKeyAdditionals, out _listAdditionals, default(List<DnsTraceResponseRecordAnswer>), MaxAnswers);
		}

		#endregion

		#region Monitoring

		/// <summary>
		/// The query row is always written; each list row appears only when that list has at least
		/// one record.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format) {
			HtmlWriter writer = new HtmlWriter();
			writer.TableKeyValueRecord("Query", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _query));
			if (0 < CountAnswers) {
				writer.TableKeyValueRecord("Answers", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAnswers));
			}
			if (0 < CountAuthorities) {
				writer.TableKeyValueRecord("Authorities", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAuthorities));
			}
			if (0 < CountAdditionals) {
				writer.TableKeyValueRecord("Additionals", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAdditionals));
			}
			return writer.ToString();
		}

		#endregion

		#region Overrides 

		/// <summary>
		/// Combines base equality with a field-by-field comparison of the query and all three lists
		/// through ObjectUtility.Equals.
		/// </summary>
		public bool Equals(DnsTraceResponseData other) {
			bool value = base.Equals(other)
				&& ObjectUtility.Equals(_query, other._query)
				&& ObjectUtility.Equals(_listAnswers, other._listAnswers)
				&& ObjectUtility.Equals(_listAuthorities, other._listAuthorities)
				&& ObjectUtility.Equals(_listAdditionals, other._listAdditionals)
			;
			return value;
		}

		#endregion

		#region IRandomize

		/// <summary>
		/// Version is set first, then the query, then the lists. Answers get their own drawn count,
		/// while authorities and additionals are both filled with the one count drawn from
		/// RandomizeCountAuthorities.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_query.Randomize(parameters);
			RandomizeUtility.RandomizeList(ref _listAnswers, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountAnswers), true);
			var count = RandomizeUtility.RandomByte(parameters, RandomizeCountAuthorities);
			RandomizeUtility.RandomizeList(ref _listAuthorities, parameters, count, true);
			RandomizeUtility.RandomizeList(ref _listAdditionals, parameters, count, true);
		}

		#endregion

		#region Version Validation

		/// <summary>
		/// Validates this object's version, then the query and the records in each list.
		/// </summary>
		public override void ValidateVersion() {
			base.ValidateVersion();
			_query?.ValidateVersion();
			BinaryFileUtility.ValidateListVersion(_listAnswers);
			BinaryFileUtility.ValidateListVersion(_listAuthorities);
			BinaryFileUtility.ValidateListVersion(_listAdditionals);
		}

		#endregion

		#region Tabbed printing

		/// <summary>
		/// Indent is two spaces per tab, so countTabs 2 gives four spaces, and each record line
		/// gets two more spaces under its section heading. Empty sections are left out, and lines
		/// are joined with CRLF with no trailing newline.
		/// </summary>
		public string ToStringTabbed(int countTabs) {
			StringBuilder sb = new StringBuilder();
			var indent = 0 < countTabs ? new string(' ', countTabs * 2) : string.Empty;
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}<< QUERY >>\r\n{0}  {1}", indent, _query.ToString());
			if (0 < CountAnswers) {
				sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}<< ANSWERS >>", indent);
				foreach (DnsTraceResponseRecordAnswer answer in _listAnswers) {
					sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}  {1}", indent, answer.ToString());
				}
			}
			if (0 < CountAuthorities) {
				sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}<< AUTHORITIES >>", indent);
				foreach (DnsTraceResponseRecordAnswer answer in _listAuthorities) {
					sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}  {1}", indent, answer.ToString());
				}
			}
			if (0 < CountAdditionals) {
				sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}<< ADDITIONALS >>", indent);
				foreach (DnsTraceResponseRecordAnswer answer in _listAdditionals) {
					sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}  {1}", indent, answer.ToString());
				}
			}
			return sb.ToString();
		}
		#endregion

		#region API specified

		/// <summary>
		/// Throws on null. Only answers and authorities are compared and additionals are ignored;
		/// both counts must match first, then each non-empty pair of lists is compared without
		/// regard to order.
		/// </summary>
		public bool AreAnswersTheSame(DnsTraceResponseData data) {
			if (null == data) throw new ArgumentNullException(nameof(data));
			int cAnswers = CountAnswers;
			int cAuthorities = CountAuthorities;
			bool value = (cAnswers == data.CountAnswers && cAuthorities == data.CountAuthorities);
			if (value && 0 < cAnswers) value = AreAnswersTheSame(_listAnswers, data._listAnswers);
			if (value && 0 < cAuthorities) value = AreAnswersTheSame(_listAuthorities, data._listAuthorities);
			return value;
		}
		/// <summary>
		/// A null list counts as zero entries, so null and an empty list match.
		/// </summary>
		private static bool AreAnswersTheSame(List<DnsTraceResponseRecordAnswer> answers, List<DnsTraceResponseRecordAnswer> otherAnswers) {
			int count = null != answers ? answers.Count : 0;
			int otherCount = null != otherAnswers ? otherAnswers.Count : 0;
			bool value = (count == otherCount);
			if (value && 0 < count) {	// must be the same number of entries and at least 1 entry
				// Sorting works on copies so the callers' lists keep their order; sorting uses the
				// record type's default comparison, and the sorted records are then compared
				// pairwise with the record's own AreAnswersTheSame, stopping at the first
				// mismatch.
				if (1 < count) { // need to sort the entries
					var sortedAnswers = new List<DnsTraceResponseRecordAnswer>(count);
					var otherSortedAnswers = new List<DnsTraceResponseRecordAnswer>(count);
					foreach (DnsTraceResponseRecordAnswer answer in answers) sortedAnswers.Add(answer);
					foreach (DnsTraceResponseRecordAnswer answer in otherAnswers) otherSortedAnswers.Add(answer);
					sortedAnswers.Sort(); otherSortedAnswers.Sort();
					answers = sortedAnswers; otherAnswers = otherSortedAnswers;
				}
				for (int i = 0; i < count; i++) {
					value = answers[i].AreAnswersTheSame(otherAnswers[i]);
					if (!value) break;
				}
			}
			return value;
		}

		/// <summary>
		/// Returns the Answer associated with the given index.  The index is based on the offset of the data
		/// in Answers + Authorities.
		/// If the index is out of range, then null.
		/// </summary>
		/// <param name="index">the offset to get the Answer if it exists.</param>
		/// <returns>if valid, the answer or null if not.</returns>
		public DnsTraceResponseRecordAnswer GetAssociatedAnswer(int index) {
			DnsTraceResponseRecordAnswer value = null;
			// Example: with 3 answers and 2 authorities, indexes 0 to 2 return answers, 3 and 4
			// return authorities[0] and authorities[1], and 5 or any negative index returns null.
			if (0 <= index) {
				int cAnswers = CountAnswers;
				int cAuthorities = CountAuthorities;
				if (0 < cAnswers && index < cAnswers) value = _listAnswers[index];
				else if (0 < cAuthorities && index >= cAnswers && index < cAnswers + cAuthorities) value = _listAuthorities[index - cAnswers];
			}
			return value;
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so changes made by the caller affect this
		/// object; the result is null for any other subtype or when the chosen list is null.
		/// </summary>
		public List<DnsTraceResponseRecordAnswer> GetRecords(AvailableAlertSubtype alertSubType) {
			List<DnsTraceResponseRecordAnswer> result = null;
			switch (alertSubType) {
				case AvailableAlertSubtype.DnsTraceResponseAnswer: result = _listAnswers; break;
				case AvailableAlertSubtype.DnsTraceResponseAuthority: result = _listAuthorities; break;
				case AvailableAlertSubtype.DnsTraceResponseAdditional: result = _listAdditionals; break;
			}
			return result;
		}

		/// <summary>
		/// Creates the list on first use; once it holds MaxAnswers (255) records, returns false
		/// without adding.
		/// </summary>
		public bool AddAnswer(DnsTraceResponseRecordAnswer item) {
			if (null == item) throw new ArgumentNullException(nameof(item));
			bool ok = true;
			if (null == _listAnswers) _listAnswers = new List<DnsTraceResponseRecordAnswer>();
			if (MaxAnswers > _listAnswers.Count) _listAnswers.Add(item);
			else ok = false;
			return ok;
		}

		/// <summary>
		/// Same rule as AddAnswer, applied to the authorities list.
		/// </summary>
		public bool AddAuthority(DnsTraceResponseRecordAnswer item) {
			if (null == item) throw new ArgumentNullException(nameof(item));
			bool ok = true;
			if (null == _listAuthorities) _listAuthorities = new List<DnsTraceResponseRecordAnswer>();
			if (MaxAnswers > _listAuthorities.Count) _listAuthorities.Add(item);
			else ok = false;
			return ok;
		}

		/// <summary>
		/// Same rule as AddAnswer, applied to the additionals list.
		/// </summary>
		public bool AddAdditional(DnsTraceResponseRecordAnswer item) {
			if (null == item) throw new ArgumentNullException(nameof(item));
			bool ok = true;
			if (null == _listAdditionals) _listAdditionals = new List<DnsTraceResponseRecordAnswer>();
			if (MaxAnswers > _listAdditionals.Count) _listAdditionals.Add(item);
			else ok = false;
			return ok;
		}

		/// <summary>
		/// Keeps the query instance but resets its contents; the lists go back to null, so every
		/// count reads 0 and HasData is false.
		/// </summary>
		public void Clear() {
			_query.Clear();
			_listAdditionals = null;
			_listAnswers = null;
			_listAuthorities = null;
		}

		#endregion
	}
}
