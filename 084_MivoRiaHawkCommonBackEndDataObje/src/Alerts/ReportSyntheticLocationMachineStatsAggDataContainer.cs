/*
 * Holds a versioned, generic list of per-location aggregate stat items of type T, together with a
 * UTC timestamp, a report date range and three test counts. It writes and reads these fields in
 * binary and positional JSON form, where version 2 adds the three counts after the list. It also
 * renders them as text fields and as HTML monitor content, and fills them randomly from shared
 * parameter keys. Merge folds another container in by summing counts, widening dates and
 * aggregating items that match by Key. Filter drops items by monitor type bit flags and location
 * ids, and Equals sorts both item lists in place before comparing them pair by pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
	public abstract class ReportSyntheticLocationMachineStatsAggDataContainer<T> : BaseVersionedData, ICloneable, IComparable<ReportSyntheticLocationMachineStatsAggDataContainer<T>>, IEquatable<ReportSyntheticLocationMachineStatsAggDataContainer<T>>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
									 where T : ReportSyntheticLocationMachineStatsAggDataFlyweight, IBinaryReaderWriter, IJsonReaderWriter, new()
	{
		#region Constructors

		protected ReportSyntheticLocationMachineStatsAggDataContainer() { }

		/// <summary>
		/// ListAggData is assigned through its property, so a null list leaves the field's initial
		/// empty list in place.
		/// </summary>
		protected ReportSyntheticLocationMachineStatsAggDataContainer(DateTime utcTimestamp, DateTime reportDateMaxUtc, DateTime reportDateMinUtc, Int32 countTestsNew, Int32 countTestsModified, Int32 countTestsDeleted, List<T> listAggData)
		{
			_utcTimestamp = utcTimestamp;
			_reportDateMaxUtc = reportDateMaxUtc;
			_reportDateMinUtc = reportDateMinUtc;
			_countTestsDeleted = countTestsDeleted;
			_countTestsModified = countTestsModified;
			_countTestsNew = countTestsNew;
			ListAggData = listAggData;
		}




		/// <summary>
		/// Items are copied one by one through their own Clone, so the new container shares no item
		/// objects with the source; an empty source keeps the field's initial empty list.
		/// </summary>
		protected ReportSyntheticLocationMachineStatsAggDataContainer(ReportSyntheticLocationMachineStatsAggDataContainer<T> copyFrom) : base(copyFrom)
		{
			_countTestsDeleted = copyFrom._countTestsDeleted;
			_countTestsModified = copyFrom._countTestsModified;
			_countTestsNew = copyFrom._countTestsNew;
			_reportDateMaxUtc = copyFrom._reportDateMaxUtc;
			_reportDateMinUtc = copyFrom._reportDateMinUtc;
			_utcTimestamp = copyFrom._utcTimestamp;
			Int32 items = copyFrom.Count;

			if (0 < items)
			{
				_listAggData = new List<T>(items);
				for (var i = 0; i < items; i++)
				{
					_listAggData.Add(copyFrom._listAggData[i].Clone() as T);
				}
			}
		}

		#endregion Constructors

		/// <summary>
		/// The copy constructor above is the deep copy available to derived types.
		/// </summary>
		public abstract object Clone();

		#region Members

		/// <summary>
		/// Version 2 is the first version whose binary, JSON and randomized forms carry the new,
		/// modified and deleted test counts.
		/// </summary>
		public const Byte CurrentVersionValue = 2;
		public const String ClassName = "ReportSyntheticLocationMachineStatsAggDataContainer";

		protected const String RandomizeCountAggDataKey = "ReportSyntheticLocationMachineStatsAggDataContainer.CountAggData";
		private static readonly RandomizeParameter RandomizeCountAggData = new RandomizeParameter(RandomizeCountAggDataKey, 0, 5);
		protected const String RandomizeCountTestsDeletedKey = "ReportSyntheticLocationMachineStatsAggDataContainer.CountTestDeleted";
		private static readonly RandomizeParameter RandomizeCountTestsDeleted = new RandomizeParameter(RandomizeCountTestsDeletedKey, 0, 5);
		protected const String RandomizeCountTestsModifiedKey = "ReportSyntheticLocationMachineStatsAggDataContainer.CountTestModified";
		private static readonly RandomizeParameter RandomizeCountTestsModified = new RandomizeParameter(RandomizeCountTestsModifiedKey, 0, 5);
		protected const String RandomizeCountTestsNewKey = "ReportSyntheticLocationMachineStatsAggDataContainer.CountTestNew";
		private static readonly RandomizeParameter RandomizeCountTestsNew = new RandomizeParameter(RandomizeCountTestsNewKey, 0, 5);
		protected const String RandomizeReportDateMaxUtcKey = "ReportSyntheticLocationMachineStatsAggDataContainer.ReportDateMaxUtc";
		private static readonly RandomizeParameter RandomizeReportDateMaxUtc = new RandomizeParameter(RandomizeReportDateMaxUtcKey, 1, 100);
		protected const String RandomizeReportDateMinUtcKey = "ReportSyntheticLocationMachineStatsAggDataContainer.ReportDateMinUtc";
		private static readonly RandomizeParameter RandomizeReportDateMinUtc = new RandomizeParameter(RandomizeReportDateMinUtcKey, 1, 100);
		protected const String RandomizeUtcTimestampKey = "ReportSyntheticLocationMachineStatsAggDataContainer.UtcTimestamp";
		private static readonly RandomizeParameter RandomizeUtcTimestamp = new RandomizeParameter(RandomizeUtcTimestampKey, 1, 100);
		protected const String RandomizeVersionKey = "ReportSyntheticLocationMachineStatsAggDataContainer.Version";
		/// <summary>
		/// GetVersionParameters passes this key and CurrentVersionValue to RandomizeUtility, which
		/// builds parameters for a chosen version.
		/// </summary>
		private static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new Int64[] { CurrentVersionValue });

		private List<T> _listAggData = new List<T>();
		private DateTime _utcTimestamp;
		private DateTime _reportDateMaxUtc;
		private DateTime _reportDateMinUtc;

		private Int32 _countTestsDeleted;
		private Int32 _countTestsModified;
		private Int32 _countTestsNew;

		public Boolean HideMonitorContentNodeDetails { get; set; }
		public Boolean ShowCondensedMonitorContent { get; set; }

		/// <summary>
		/// Version 1 JSON has five elements: version, timestamp, max date, min date and item list;
		/// version 2 appends the three counts for eight.
		/// </summary>
		private const Int32 JsonSizeV1 = 5;
		private const Int32 JsonSizeV2 = 8;

		#endregion Members

		#region Properties

		public Int32 Count => _listAggData.Count;

		public Int32 CountTestsDeleted
		{
			get => _countTestsDeleted;
			set => _countTestsDeleted = value;
		}

		public Int32 CountTestsModified
		{
			get => _countTestsModified;
			set => _countTestsModified = value;
		}

		public Int32 CountTestsNew
		{
			get => _countTestsNew;
			set => _countTestsNew = value;
		}

		/// <summary>
		/// Returns true at the first item with CountTestsExpected above zero, and false for an
		/// empty list.
		/// </summary>
		public Boolean HasAnyTestsExpected
		{

			get
			{
				var result = false;
				for (int i = 0, count = _listAggData.Count; i < count; i++)
				{
					result = 0 < _listAggData[i].CountTestsExpected;
					if (result) break;
				}

				return result;
			}
		}

		/// <summary>
		/// The setter ignores null, so code that reads the list through this property always gets a
		/// list.
		/// </summary>
		public List<T> ListAggData
		{
			get => _listAggData;
			set
			{
				if (value != null)
					_listAggData = value;
			}
		}

		public DateTime ReportDateMaxUtc
		{
			get => _reportDateMaxUtc;
			set => _reportDateMaxUtc = value;
		}

		public DateTime ReportDateMinUtc
		{
			get => _reportDateMinUtc;
			set => _reportDateMinUtc = value;
		}

		public DateTime UtcTimestamp
		{
			get => _utcTimestamp;
			set => _utcTimestamp = value;
		}

		#endregion Properties

		#region IBinaryReaderWriter

		public override Byte CurrentVersion => CurrentVersionValue;


		protected static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Ordering uses only the UTC timestamp, so containers with equal timestamps compare as 0
		/// even when their items differ.
		/// </summary>
		public Int32 CompareTo(ReportSyntheticLocationMachineStatsAggDataContainer<T> other)
		{
			return _utcTimestamp.CompareTo(other._utcTimestamp);
		}

		/// <summary>
		/// Field order here must match Read exactly: base data, timestamp, max date, min date, item
		/// list, then the counts only when Version is above 1, then the end-of-record marker.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.WriteDateTime(_utcTimestamp);
			writer.WriteDateTime(_reportDateMaxUtc);
			writer.WriteDateTime(_reportDateMinUtc);
			writer.WriteCollection4(_listAggData);

			if (Version > 1)
			{
				writer.Write(_countTestsNew);
				writer.Write(_countTestsModified);
				writer.Write(_countTestsDeleted);
			}

			writer.WriteEndOfRecord();
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			reader.ReadDateTime(ref _utcTimestamp);
			reader.ReadDateTime(ref _reportDateMaxUtc);
			reader.ReadDateTime(ref _reportDateMinUtc);
			reader.ReadList4(ref _listAggData);

			// Counts are reset first so a version 1 record read into a reused object does not keep
			// counts from an earlier read.
			_countTestsNew = 0;
			_countTestsModified = 0;
			_countTestsDeleted = 0;

			if (Version > 1)
			{
				_countTestsNew = reader.ReadInt32();
				_countTestsModified = reader.ReadInt32();
				_countTestsDeleted = reader.ReadInt32();
			}

			reader.ReadEndOfRecord();
		}

		#endregion

		#region IJsonReaderWriter

		/// <summary>
		/// Picks the element count for the current Version; the JSON writer uses it as the initial
		/// list capacity.
		/// </summary>
		public virtual Int32 JsonSize => Version > 1 ? JsonSizeV2 : JsonSizeV1;

		/// <summary>
		/// The JSON form is a positional array in the same order as the binary form, with the
		/// version as the first element.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			var objects = new List<JsonObject>(JsonSize)
			{
				new JsonObject(Version),
				new JsonObject(_utcTimestamp),
				new JsonObject(_reportDateMaxUtc),
				new JsonObject(_reportDateMinUtc),
				JsonObject.ConvertListToJsonObject(_listAggData)
			};

			if (Version > 1)
			{
				objects.Add(new JsonObject(_countTestsNew));
				objects.Add(new JsonObject(_countTestsModified));
				objects.Add(new JsonObject(_countTestsDeleted));
			}

			writer = new JsonObject(objects);
		}

		public void Read(JsonObject reader)
		{
			// Validation uses the version 1 size; the version read from element 0 then decides
			// whether three more elements are read.
			reader.ValidateArray(JsonSizeV1);
			var json = reader.ArrayObject;
			var index = 0;

			// Version must be set before the check below, because it selects whether the count
			// elements are present.
			Version = (Byte) json[index++].IntegerObject;
			_utcTimestamp = json[index++].DateTimeObject;
			_reportDateMaxUtc = json[index++].DateTimeObject;
			_reportDateMinUtc = json[index++].DateTimeObject;
			JsonObject.ConvertJsonObjectToList(json[index++], ref _listAggData);

			_countTestsNew = 0;
			_countTestsModified = 0;
			_countTestsDeleted = 0;

			if (Version > 1)
			{
				_countTestsNew = (Int32) json[index++].IntegerObject;
				_countTestsModified = (Int32) json[index++].IntegerObject;
				_countTestsDeleted = (Int32) json[index++].IntegerObject;
			}
		}

		#endregion

		#region ITextWriter

		/// <summary>
		/// Writes label/value field pairs, then one header taken from the first item followed by
		/// every item's own fields.
		/// </summary>
		public virtual void Write(TextFile writer)
		{
			var count = _listAggData.Count;
			
			writer.WriteNextField("Count-Agg-Stats");
			writer.WriteNextField(count.ToString("n0", CultureInfo.InvariantCulture), true, true);

			writer.WriteNextField("Timestamp");
			writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_utcTimestamp), true, true);

			// DateTime.MinValue marks an unset minimum date, so the date range is written only
			// when items exist and a minimum was set.
			if ((0 < count) && !_reportDateMinUtc.Equals(DateTime.MinValue))
			{
				writer.WriteNextField("Min-Report-Date");
				writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_reportDateMinUtc), true, true);

				writer.WriteNextField("Max-Report-Date");
				writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_reportDateMaxUtc), true, true);
			}

			writer.WriteNextField("Tests-New");
			writer.WriteNextField(_countTestsNew.ToString("n0", CultureInfo.InvariantCulture), true, true);

			writer.WriteNextField("Tests-Modified");
			writer.WriteNextField(_countTestsModified.ToString("n0", CultureInfo.InvariantCulture), true, true);

			writer.WriteNextField("Tests-Deleted");
			writer.WriteNextField(_countTestsDeleted.ToString("n0", CultureInfo.InvariantCulture), true, true);

			if (0 < count)
			{
				T data;
				for (var i = 0; i < count; i++)
				{
					data = _listAggData[i];
					// The blank field and the header are written once, before the first item only.
					if (i == 0)
					{
						writer.WriteNextField(String.Empty, true);
						writer.WriteNextField(data.GetCsvFileHeader(), true);
					}
					data.Write(writer);
				}
			}
		}

		#endregion

		#region IMonitorable

		/// <summary>
		/// For any format other than ConsoleBenchmarkCondensed, builds an HTML key/value table and
		/// appends item details unless HideMonitorContentNodeDetails is set or the list is empty;
		/// that condensed console format returns only the item details, or an empty string.
		/// </summary>
		public override String GetMonitorContent(MonitorFormat format)
		{
			int count = _listAggData.Count;

			if (format != MonitorFormat.ConsoleBenchmarkCondensed)
			{
				
				var result = new HtmlWriter(4 * 1024);
				var condensedMonitor = ShowCondensedMonitorContent;

				// Condensed mode hides the item count and, below, any test count that is zero; for
				// example, with new=0 and deleted=2 only Tests-Deleted is shown.
				if (!condensedMonitor)
					result.TableKeyValueRecord("Count-Agg-Stats", count);

				result.TableKeyValueRecord("Timestamp", Logger.GetUtcPlusLocalTimestampString(_utcTimestamp));

				if ((0 < count) && !_reportDateMinUtc.Equals(DateTime.MinValue))
				{
					result.TableKeyValueRecord("Min-Report-Date", Logger.GetUtcPlusLocalTimestampString(_reportDateMinUtc));
					result.TableKeyValueRecord("Max-Report-Date", Logger.GetUtcPlusLocalTimestampString(_reportDateMaxUtc));
				}

				if (!condensedMonitor || (0 < _countTestsNew))
					result.TableKeyValueRecord("Tests-New", _countTestsNew.ToString("n0", CultureInfo.InvariantCulture));

				if (!condensedMonitor || (0 < _countTestsModified))
					result.TableKeyValueRecord("Tests-Modified", _countTestsModified.ToString("n0", CultureInfo.InvariantCulture));

				if (!condensedMonitor || (0 < _countTestsDeleted))
					result.TableKeyValueRecord("Tests-Deleted", _countTestsDeleted.ToString("n0", CultureInfo.InvariantCulture));

				result.TableEnd();

				if (!HideMonitorContentNodeDetails && (0 < count))
				{
					result.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAggData, -1));
				}

				return result.ToString();
			}

			if (!HideMonitorContentNodeDetails && (0 < count))
			{
				return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAggData, -1);
			}

			return String.Empty;
		}

		/// <summary>
		/// The footer is always empty; every field goes into GetMonitorContent.
		/// </summary>
		public override string GetMonitorFooter(MonitorFormat format)
		{
			return String.Empty;
		}

		#endregion IMonitorable

		#region IEquatable

		/// <summary>
		/// Scalar fields and item counts are compared first; items are compared only when all of
		/// those match and the list is not empty.
		/// </summary>
		public bool Equals(ReportSyntheticLocationMachineStatsAggDataContainer<T> other)
		{
			bool result = base.Equals(other) &&
						  _utcTimestamp.Equals(other._utcTimestamp) &&
						  _reportDateMaxUtc.Equals(other._reportDateMaxUtc) &&
						  _reportDateMinUtc.Equals(other._reportDateMinUtc) &&
						  _countTestsNew.Equals(other._countTestsNew) &&
						  _countTestsModified.Equals(other._countTestsModified) &&
						  _countTestsDeleted.Equals(other._countTestsDeleted) &&
						  Count.Equals(other.Count);

			var count = Count;
			if (result && (0 < count))
			{
				// Both lists are sorted in place so items compare by position regardless of
				// insertion order; this changes the item order of both containers, and List.Sort
				// with the default comparer throws InvalidOperationException when T cannot be
				// compared.
				_listAggData.Sort();
				other._listAggData.Sort();

				for (var i = 0; i < count; i++)
				{
					result = _listAggData[i].Equals(other._listAggData[i]);
					if (!result)
						break;
				}
			}

			return result;
		}

		#endregion

		#region IRandomize

		/// <summary>
		/// Version is drawn first because it decides whether the counts get random values or stay
		/// at zero, matching what Write and Read handle for that version.
		/// </summary>
		public void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
			_reportDateMaxUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportDateMaxUtc);
			_reportDateMinUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportDateMinUtc);

			// The number of random items comes from the CountAggData parameter, whose bounds are 0
			// and 5.
			RandomizeUtility.RandomizeList(ref _listAggData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountAggData));

			_countTestsNew = 0;
			_countTestsModified = 0;
			_countTestsDeleted = 0;

			if (Version > 1)
			{
				_countTestsNew = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsNew);
				_countTestsModified = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsModified);
				_countTestsDeleted = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsDeleted);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Combines another container into this one; for example, new-test counts of 2 and 3 become
		/// 5, the later timestamp and max date are kept, and the earlier min date is kept.
		/// </summary>
		public void Merge(ReportSyntheticLocationMachineStatsAggDataContainer<T> dataContainer)
		{
			// A null argument throws before any field changes.
			if (dataContainer is null) throw new ArgumentNullException(nameof(dataContainer));

			_countTestsDeleted += dataContainer._countTestsDeleted;
			_countTestsModified += dataContainer._countTestsModified;
			_countTestsNew += dataContainer._countTestsNew;
			if (dataContainer._reportDateMaxUtc > _reportDateMaxUtc) _reportDateMaxUtc = dataContainer._reportDateMaxUtc;
			// An unset minimum (MinValue) always takes the other container's minimum, even if that
			// is also MinValue.
			if (_reportDateMinUtc.Equals(DateTime.MinValue) || dataContainer._reportDateMinUtc < _reportDateMinUtc) _reportDateMinUtc = dataContainer._reportDateMinUtc;
			if (dataContainer._utcTimestamp > _utcTimestamp) _utcTimestamp = dataContainer._utcTimestamp;

			var countInitialListAggData = dataContainer._listAggData.Count;
			var countCurrentListAggData = _listAggData.Count;
			int i;

			// Capacity is one plus 1.5 times the larger list; for 4 and 10 items that gives 1 + 15
			// = 16.
			var dictionary = new Dictionary<object, T>(1 + (Int32) (1.5 * Math.Max(countCurrentListAggData, countInitialListAggData)));
			for (i = 0; i < countCurrentListAggData; i++)
			{
				var item = _listAggData[i];
				// If this list holds two items with the same Key, the later one replaces the
				// earlier in the dictionary and receives all matching aggregates.
				dictionary[item.Key] = item;
			}

			for (i = 0; i < countInitialListAggData; i++)
			{
				var dataInitial = dataContainer._listAggData[i];
				// Matched items are aggregated into this container's existing object; added clones
				// are not put in the dictionary, so two unmatched source items with one Key both
				// get appended as separate clones.
				if (dictionary.TryGetValue(dataInitial.Key, out var dataTarget))
				{
					 dataTarget.Aggregate(dataInitial);
				}
				else
				{
					// Cloning keeps this container from sharing item objects with the merged-in
					// source.
					_listAggData.Add(dataInitial.Clone() as T);
				}
			}
		}

		/// <summary>
		/// Applies the per-item clear to every item and leaves the container's own counts and dates
		/// unchanged.
		/// </summary>
		public void ClearUniqueTestsExpectedAndPreviousFailures()
		{
			for (int i = 0, count = Count; i < count; i++)
			{
				_listAggData[i].ClearUniqueTestsExpectedAndPreviousFailures();
			}
		}

		/// <summary>
		/// Returns at once when the flags are zero or negative and no node ids are given; otherwise
		/// an item is dropped when its match result differs from the include flag, for example a
		/// type not in the flags with includeMonitorTypes true.
		/// </summary>
		public void Filter(Int64 monitorTypeBitFlags, Boolean includeMonitorTypes, IDictionary<Int16, Boolean> dictionaryNodeIds, Boolean includeNodeIds)
		{
			var filterMonitorType = 0 < monitorTypeBitFlags;
			var filterNodeIds = (null != dictionaryNodeIds) && (0 < dictionaryNodeIds.Count);
			if (!filterMonitorType && !filterNodeIds) return;

			var count = Count;
			T data;
			for (var i = 0; i < count; i++)
			{
				data = _listAggData[i];

				var removeItem =
					(filterMonitorType && !(0L < (monitorTypeBitFlags & SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(data.MonitorTypeId))).Equals(includeMonitorTypes)) ||
					(filterNodeIds && !dictionaryNodeIds.ContainsKey(data.SyntheticLocationId).Equals(includeNodeIds));

				if (removeItem)
				{
					// Decrementing i and count after RemoveAt re-checks the item that moved into
					// the freed slot and keeps the loop within the shorter list.
					_listAggData.RemoveAt(i--);
					count--;
				}
			}
		}

		#endregion
	}
}
