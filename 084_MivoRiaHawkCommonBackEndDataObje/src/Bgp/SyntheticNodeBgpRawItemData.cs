// ================================================================
// Declarations
// ================================================================
#region USINGS

using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System.Xml;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion USINGS
// ===========================================================================

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// One transaction-step view of a BGP run. It pairs a single BgpDataItem with its parent raw
	/// data, takes shared fields from the parent, and derives its error state from the item's
	/// Status. Most queries try the item first and fall back to the parent.
	/// </summary>
	public class SyntheticNodeBgpRawItemData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeBgpRawItemData>, IRandomize
	{
		#region CONSTANTS
		
		public const byte CurrentVersionValueBgp            = 1;
		public const string ClassName                       = "SyntheticNodeBgpRawItemData";
		public const string RandomizeVersionBgpKey          = "SyntheticNodeBgpRawItemData.VersionBgp";

		private static readonly RandomizeParameter RandomizeVersionBgp = new RandomizeParameter(RandomizeVersionBgpKey , CurrentVersionValueBgp);

		#endregion CONSTANTS

		// ================================================================
		#region MEMBER

		private SyntheticNodeBgpRawData _rawData = null;
		/// <summary>
		/// Update stores the parent's list element itself, not a copy, so changes made through this
		/// view reach the parent's list.
		/// </summary>
		private BgpDataItem _itemData            = null;
		private byte _versionBgp		         = CurrentVersionValueBgp;


		#endregion MEMBER
		// ================================================================
		#region PUBLIC PROPERTIES

		public byte VersionBgp																	 {
			get                                                                     => (_versionBgp);
			private set                                                             => _versionBgp = value.ValidateVersionForReading(CurrentVersionValueBgp);
		}

		public BgpDataItem ItemData																 {
			get                                                                     => (_itemData);
			set                                                                     => _itemData = value;

		}

		public SyntheticNodeBgpRawData RawData													 {
			get                                                                     => (_rawData);
			set                                                                     => _rawData = value;

		}

		#endregion PUBLIC PROPERTIES
		// ================================================================
		#region OVERRIDES

		public override byte JsonVersion => (CurrentVersionValueBgp);

		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
			get {
				List<AvailableLightCustomReportNonDateKey> registeredDimensions = new();
				// A blank item or blank raw data stands in when one is missing, so the dimension
				// list does not depend on state. Item dimensions come first, then the parent's.
				registeredDimensions.AddRange((_itemData ?? new BgpDataItem()).RegisteredDimensions);
				registeredDimensions.AddRange((_rawData  ?? new SyntheticNodeBgpRawData()).RegisteredDimensions);
				return(registeredDimensions);
			}
		}

		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
			get {
				List<AvailablePartitionTestReportMetricType> registeredMetrics = new();
				// Only the item's metrics are listed; the parent's are not included.
				registeredMetrics.AddRange((_itemData ?? new BgpDataItem()).RegisteredMetrics);
				return(registeredMetrics);
			}
		}

		public override string Url {
			get => _rawData?.Url;
			// Url is always read from the parent and the setter discards its value, so assigning
			// Url has no effect. It is null when there is no parent.
			set => _ = value;
		}
		public override ulong? UrlHashDJB2 {
			get => _rawData?.UrlHashDJB2;
		}

		/// <summary>
		/// Holds the 1-based step index that the parent's GetTransactionStepRawData passes in; it
		/// is 0 until set.
		/// </summary>
		public ushort TransactionStepIndex { get; set; } = 0;

		#endregion OVERRIDES
		// ================================================================
		#region Constructor

		public SyntheticNodeBgpRawItemData()
		{
		}

		public SyntheticNodeBgpRawItemData(SyntheticNodeBgpRawData rawData, BgpDataItem itemData, ushort transactionStepIndex, DateTime? scheduleWindowOverride = null)
		{
			// Update reads rawData.ResultsObject, so rawData must not be null here.
			Update(rawData, itemData, transactionStepIndex, scheduleWindowOverride);
		}
		public SyntheticNodeBgpRawItemData(SyntheticNodeBgpRawItemData copyFrom, bool doFullCopyOfItemData = false) : base(copyFrom)
		{
			_versionBgp      = copyFrom._versionBgp;
			// By default the copy shares the source's item. Passing true builds a new BgpDataItem
			// and re-attaches the source item's Parent.
			if (!doFullCopyOfItemData)
				_itemData         = copyFrom._itemData;
			else
			{
				_itemData         = new BgpDataItem(copyFrom._itemData);
				_itemData.Parent  = copyFrom._itemData.Parent;
			}

			// The parent raw data is always shared, never copied.
			_rawData        = copyFrom._rawData;
			TransactionStepIndex = copyFrom.TransactionStepIndex;
		}

		#endregion Constructor

		// ================================================================
		#region PUBLIC METHODS

		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Base parameters are always resolved for base version 16, then the item's BGP version
			// key is applied.
			IDictionary<string, RandomizeParameter> versionParameters = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
			return(RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueBgp, RandomizeVersionBgpKey));
		}

		#endregion PUBLIC METHODS

		// ================================================================
		#region OVERRIDDEN METHODS

		public override object Clone()
		{
			// The clone shares the item instance, because doFullCopyOfItemData defaults to false.
			return(new SyntheticNodeBgpRawItemData(this));
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);                                        
			writer.Write(_versionBgp.ValidateVersionForWriting(CurrentVersionValueBgp));
			// The parent raw data is not written, so reading back leaves _rawData as it was: null
			// on a new instance.
			BinaryFileUtility.WriteObject(writer, _itemData);
		}
		
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			_versionBgp                                                         = reader.ReadByte();
			// Must follow the version byte, matching the write order.
			BinaryFileUtility.ReadObject<BgpDataItem>(reader, ref _itemData, false);
		}
		
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);

			// With no item, nothing item-related is written, while reading always creates an item
			// so that _itemData is non-null afterwards.
			_itemData?.Write(dictionary);
		}
		
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);

			_itemData                                                          ??= new BgpDataItem();
			_itemData.Read(dictionary);
		}

		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);

			_itemData?.Write(parent, document);
		}

		public override void Read(XmlNode parent)
		{
			base.Read(parent);

			_itemData ??= new BgpDataItem();
			_itemData.Read(parent);
		}

		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			return(other is SyntheticNodeBgpRawItemData server && Equals(server));
		}
		
		public bool Equals(SyntheticNodeBgpRawItemData other)
		{
			// The item data is always compared. Unlike the parent class, the version is compared
			// only when both sides come from binary.
			bool versionComparison                                              = IsReadFromBinary && other.IsReadFromBinary;
			// The parent raw data takes no part in equality.
			bool result                                                         = base.Equals(other) && ObjectUtility.Equals(_itemData, other._itemData);

			// The version is checked only after the base and item comparisons have already
			// succeeded.
			if (result && versionComparison)
				result                                                          = _versionBgp.Equals(other._versionBgp);

			return (result);
		}
	
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			VersionBgp                                                          = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
			// The random item replaces the current one and is not linked to any parent raw data.
			_itemData                                                           = RandomizeUtility.RandomizeObject<BgpDataItem>(parameters);
		}

		public override void Clear()
		{
			base.Clear();
			// The shared parent raw data may be used by other item views on the same run, so it
			// is detached rather than cleared.
			_rawData = null;
			// The item is cleared in place. When it came from Update, it is the parent's list
			// element itself.
			_itemData?.Clear();
		}

		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object result                                                      = null;

			switch (filter.FilterType) {
				// A zero error code is returned as the int itself. Any other code goes through
				// delGenerateObject to build the key.
				case AvailableLightCustomReportNonDateKey.ErrorCode       : { int errorCode = ErrorCode; result = errorCode == 0 ? errorCode : delGenerateObject(this, filter); break; }
				// The HasError key is the byte 0 for success or 10 for an error.
				case AvailableLightCustomReportNonDateKey.HasError        : result = ErrorCode == 0 ? (byte)(0) : (byte)(10); break;
				// The runtime is truncated to the minute, so runs at 12:34:05 and 12:34:50 share
				// the key for 12:34.
				case AvailableLightCustomReportNonDateKey.RunTimeMinute   : result = DateTimeUtility.GetString(DateTimeUtility.TruncateToMinute(ActualRuntimeUtc), DateTimeUtility.Format.Iso8601Minute); break;
				case AvailableLightCustomReportNonDateKey.TestStepIndex   : result = TransactionStepIndex; break;
				// The parent is asked only when there is no item or the item returns null.
				default										              : result = _itemData?.GetDimensionKey(filter, delGenerateObject) ?? _rawData?.GetDimensionKey(filter, delGenerateObject); break;
			}
			return (result);
		}
		
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Same fallback order as for dimension keys: item first, then parent.
			double? result                                                      = _itemData?.GetMetricValue(metricType, helperData) ?? _rawData?.GetMetricValue(metricType, helperData);
			return (result);
		}

		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Only this step's item is added to the trace-route graph. True is returned without
			// checking the metric type.
			if (measurement is TraceRouteGraphData trData) { trData.Aggregate(_itemData, helperData?.UtcNow ?? DateTime.UtcNow); return(true); }
			// False when neither the item nor the parent is present.
			bool result                                                           = _itemData?.AggregateMeasurement(measurement, metricType, helperData) ?? _rawData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
			return(result);
		}
		
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result                                                                = null;
			// Only the parent handles macros. Success is judged by a non-null result, not by the
			// parent's return value.
			if (_rawData != null) _rawData.HandleMacros(keyword, parameters, out result);
			return (result != null);
		}

		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer                                                     = new HtmlWriter();
			// The base additional header is not included, so this view adds just the one column.
			writer.Th("Bgp-Item");
			return(writer.ToString());
		}

		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer                                                     = new HtmlWriter();
			// A non-breaking space keeps the cell present when there is no item.
			writer.Td(_itemData is not null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _itemData) : "&nbsp;");
			return(writer.ToString());
		}
		
		#endregion OVERRIDDEN METHODS
		// ================================================================
		#region PRIVATE METHODS

		internal void Update(SyntheticNodeBgpRawData rawData, BgpDataItem itemData, ushort transactionStepIndex, DateTime? scheduleWindowOverride = null)
		{
			ResultsObject        = rawData.ResultsObject;
			_rawData             = rawData;
			// Runs after _rawData is set, because the item update falls back to
			// _rawData.ActualRuntimeUtc.
			Update(itemData, transactionStepIndex, scheduleWindowOverride);
			// If the parent has no monitor data, it is taken from the item's own parent chain
			// instead.
			MonitorRawData       = _rawData?.MonitorRawData ?? _itemData?.Parent?.RawData?.MonitorRawData;
			MonitorVersion       = _rawData?.MonitorVersion;
			TotalTimeMSec        = _rawData?.TotalTimeMSec ?? default;
		}

		internal void Update(BgpDataItem itemData, ushort transactionIndex, DateTime? scheduleWindowOverride = null)
		{
			_itemData          = itemData;
			AddressStruct      = _itemData?.PeerStruct;
			// The item's Status, cast to int, becomes the error code. A null item gives 0, which
			// means no error.
			ErrorCode          = _itemData is not null ? (int) _itemData.Status : default;
			HasErrorAny        = ErrorCode != 0;
			TransactionStepIndex = transactionIndex;
			// An override wins. Otherwise the parent's runtime is used, so the parent must be set
			// when no override is given.
			ActualRuntimeUtc   = scheduleWindowOverride ?? _rawData.ActualRuntimeUtc;
		}

		public void ClearEvents(bool allowResetOfAsnPathValues = true)
		{
			if (_itemData is not null)
			{
				_itemData.ClearEvents(allowResetOfAsnPathValues);
				// Clearing events can change the item's Status, so ErrorCode and HasErrorAny are
				// recomputed to stay consistent. A null item leaves both unchanged.
				ErrorCode = (int) _itemData.Status;
				HasErrorAny = ErrorCode != 0;
			}
		}

		#endregion PRIVATE METHODS
		// ================================================================
	}
}
