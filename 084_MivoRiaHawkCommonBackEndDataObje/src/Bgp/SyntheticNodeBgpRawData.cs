// ================================================================
// Declarations
// ================================================================
#region USINGS

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion USING
// ================================================================

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// Raw BGP run record: the base synthetic-node fields plus one BgpData, whose RawData
	/// back-reference is pointed at this instance by the constructors, the Bgp setter, Update and
	/// ReadNoEndOfRecord.
	/// </summary>
	public class SyntheticNodeBgpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeBgpRawData>
	{
		#region CONSTANTS

		/// <summary>
		/// Written after the base binary record. ReadNoEndOfRecord stores the byte as read, while
		/// the VersionBgp setter checks it against this value.
		/// </summary>
		public const byte               CurrentVersionValueBgp                      = 1;
		public const byte               CurrentJsonVersion                          = 1;
		
		public const string				ClassName                                   = "SyntheticNodeBgpRawData";

		public const string				RandomizeVersionBgpKey                      = "SyntheticNodeBgpRawData.Version";
		public const string             RandomizeErrorCodeKey                       = "SyntheticNodeBgpRawData.ErrorCode";
		public const string             RandomizeReceiveBytesKey                    = "SyntheticNodeBgpRawData.ReceiveBytes";

		private const string            JsonKeyReturnCode                           = "ReturnCode";
		private const string            JsonSubkeyReceiveBytes                      = "Receive";

		private static readonly RandomizeParameter RandomizeVersionBgp              = new(RandomizeVersionBgpKey           , CurrentVersionValueBgp);
		private static readonly RandomizeParameter RandomizeErrorCode               = new(RandomizeErrorCodeKey            , 0, 0, 0, 0, 0, 2, 3, 5);
		private static readonly RandomizeParameter RandomizeReceiveBytes            = new(RandomizeReceiveBytesKey         , 100, 10000);

		#endregion CONSTANTS
		// ================================================================
		#region STATIC CLASS

		private delegate IMeasurement GetMeasurementFn(SyntheticNodeBgpRawData data);

		#endregion STATIC CLASS
		// ================================================================
		#region OVERRIDES

		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
			get {
				// A new list is built on each call, so a caller can change the returned list
				// without touching the base's list. No BGP-specific dimensions are added on top of
				// the base ones.
				List<AvailableLightCustomReportNonDateKey> registeredDimensions = new List<AvailableLightCustomReportNonDateKey>();
				registeredDimensions.AddRange(base.RegisteredDimensions);
				return(registeredDimensions);
			}
		}

		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
			get {
				// Same pattern as RegisteredDimensions: a fresh copy of the base metrics, with
				// nothing BGP-specific added.
				List<AvailablePartitionTestReportMetricType> registeredMetrics = new List<AvailablePartitionTestReportMetricType>();
				registeredMetrics.AddRange(base.RegisteredMetrics);
				return(registeredMetrics);
			}
		}

		#endregion OVERRIDES
		// ================================================================
		#region MEMBER

		private BgpData                 _bgpData;
		/// <summary>
		/// Starts at the current version, so an object built in code writes a valid version without
		/// any extra setup.
		/// </summary>
		private byte                    _versionBgp                             = CurrentVersionValueBgp;

		#endregion MEMBER
		// ================================================================
		#region PROPERTIES

		public byte VersionBgp															{
			get                                                                         => (_versionBgp);
			// Randomize assigns through this setter, so a randomized byte passes through
			// ValidateVersionForReading with the current version.
			private set                                                                 => _versionBgp = value.ValidateVersionForReading(CurrentVersionValueBgp);
		}

		public BgpData Bgp																{
			get                                                                         => (_bgpData);
			// A null assignment is ignored, so this setter never empties _bgpData and Clear, Read
			// and Write can use it directly. Any accepted instance is re-parented to this record.
			set                                                                         { if (value != null) { _bgpData = value; _bgpData.RawData = this; } }
		}

		/// <summary>
		/// Null only if _bgpData is null, and every constructor sets it.
		/// </summary>
		public List<BgpDataItem> ListItems												=> (_bgpData?.ListItems);
		#endregion PROPERTIES
		// ================================================================
		#region CONSTRUCTOR

		public SyntheticNodeBgpRawData()
		{
			// Even an empty record owns a BgpData that is already linked back, so reading into it
			// works right away.
			_bgpData                                                                = new(){RawData = this};
		}

		public SyntheticNodeBgpRawData(SyntheticNodeBgpRawData copyFrom) : base(copyFrom)
		{
			_versionBgp                                                             = copyFrom._versionBgp;
			// The copy gets its own BgpData, built from the source's with the true flag. If the
			// source has none, the copy gets an empty one, so the copy never shares the source's
			// instance.
			_bgpData                                                                = (copyFrom._bgpData is not null) ? new(copyFrom._bgpData, true) : new();
			_bgpData.RawData                                                        = this;
		}

		#endregion CONSTRUCTOR
		// ================================================================
		#region STATIC METHODS

		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Base parameters are always resolved for base version 4, whatever version is
			// requested. The BGP version is then applied under RandomizeVersionBgpKey.
			IDictionary<string, RandomizeParameter> versionParameters               = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
			return(RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueBgp, RandomizeVersionBgpKey));
		}

		#endregion STATIC METHODS
		// ================================================================
		#region OVERRIDDEN METHODS

		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			// Any other runtime type compares unequal.
			return(other is SyntheticNodeBgpRawData server && Equals(server));
		}
	
		public bool Equals(SyntheticNodeBgpRawData other)
		{
			// The version byte is compared when either side was read from binary. The item class
			// instead requires both sides to be read from binary.
			bool versionComparison                                                  = IsReadFromBinary || other.IsReadFromBinary;

			bool result = (base.Equals(other) && 
						  (!versionComparison || _versionBgp.Equals(other._versionBgp)) &&
						   ObjectUtility.Equals<BgpData>(_bgpData, other._bgpData));
			return (result);
		}
	
		public override byte JsonVersion => (CurrentJsonVersion);
	
		public override void Clear()
		{
			base.Clear();
			_bgpData.Clear();
		}

		public override object Clone()
		{
			// Goes through the copy constructor, so the clone gets its own BgpData rather than
			// sharing this one.
			return (new SyntheticNodeBgpRawData(this));
		}
		
		public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
		{
			BaseSyntheticNodeRawData result                                         = null;

			// Step indexes start at 1, so index 0 and an index past the item list both return null.
			if (transactionStepIndex > 0)
			{
				// Example: with 3 items, step indexes 1 to 3 map to ListItems[0] to [2], and index
				// 4 returns null.
				int count                                                           = _bgpData.CountItems;
				if (transactionStepIndex <= count)
				{
					// transactionStepIndex in SyntheticTest Run Step starts from 1
					// but we access the itemData at its index which starts from 0
					SyntheticNodeBgpRawItemData itemData                            = (prevData as SyntheticNodeBgpRawItemData) ?? new();
					// If prevData is already an item view, it is reused and overwritten, so a
					// caller walking the steps can recycle one object. Any other prevData is
					// ignored and a new item is created.
					itemData.Update(this, _bgpData?.ListItems[transactionStepIndex - 1], transactionStepIndex);
					result                                                          = itemData;
				}
			}
			return(result);
		}
		
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Trace-route graphs get the whole BgpData, stamped with the helper's UtcNow, or the
			// current UTC time when helperData is null. True is returned before the metric type is
			// looked at.
			if (measurement is TraceRouteGraphData trData) { trData.Aggregate(_bgpData, helperData?.UtcNow ?? DateTime.UtcNow); return(true); }

			bool result                                                             = false;
			// helperData is dereferenced from here on, and run (CountRuns) weights every case
			// below.
			int run                                                                 = helperData.CountRuns;

			switch (metricType) {
				// Example: with run=3, a failed record that is not SLA-purged adds (0,3). A purged
				// failure or a success adds (3,3).
				case AvailablePartitionTestReportMetricType.AggregateAverage : result = AggregatePercentageMeasurement(measurement, (HasErrorAny && !helperData.IsSLAPurged) ? 0 : run, run); break;
				case AvailablePartitionTestReportMetricType.PercentFail      :
				// Both percent metrics receive the same success count, for example (0,2) for a
				// failure with run=2.
				case AvailablePartitionTestReportMetricType.PercentSuccess   : result = AggregatePercentageMeasurement(measurement, HasErrorAny ? 0 : run, run); break;
				// Counts failures instead: (run, run) when the record has an error, otherwise (0,
				// run).
				case AvailablePartitionTestReportMetricType.AggregateTotal   : result = AggregatePercentageMeasurement(measurement, HasErrorAny ? run : 0, run); break;
				// Adds the run count whether or not the record failed, but only when the
				// measurement is a Measurement.
				case AvailablePartitionTestReportMetricType.TotalRuns        : if (measurement is Measurement m1) { m1.IncrementCounter(run); result = true; } break;
				case AvailablePartitionTestReportMetricType.CountErrorCodes  :
				// Successful records add nothing and return false.
				case AvailablePartitionTestReportMetricType.CountFail        : if (HasErrorAny && measurement is Measurement m2) { m2.IncrementCounter(run); result = true; } break;
				default                                                      : result = base.AggregateMeasurement(measurement, metricType, helperData); break;
			}
			return(result);
		}
		
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear runs first, so no earlier state survives. The BGP version is then set through
			// the validating setter, and the existing BgpData is randomized in place.
			Clear();
			base.Randomize(parameters);
			VersionBgp                                                              = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
			_bgpData.Randomize(parameters);
		}

		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Results of any other type are ignored completely, including the base update.
			if (data is not SyntheticNodeBgpTestResultsData bgpData) return;

			base.Update(data, useTransactionValue);
			// A new BgpData built from the results replaces the old one, so it must be re-linked
			// to this record.
			_bgpData                                                                = new(bgpData.Bgp);
			_bgpData.RawData                                                        = this;
		}		
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// Read order must match WriteNoEndOfRecord: base record, then version byte, then
			// BgpData. This byte is not passed through the setter's validation.
			_versionBgp                                                             = reader.ReadByte();
			_bgpData.Read(reader);
			_bgpData.RawData                                                        = this;
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			writer.Write( _versionBgp.ValidateVersionForWriting(CurrentVersionValueBgp));
			_bgpData.Write(writer);
		}
		
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);
			// JSON and XML carry no BGP version byte. BgpData reads from the same dictionary or
			// node as the base.
			_bgpData.Read(dictionary);
		}
		
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);
			_bgpData.Write(dictionary);
		}

		public override void Read(XmlNode parent)
		{
			base.Read(parent);
			_bgpData.Read(parent);
		}

		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
			_bgpData.Write(parent, document);
		}

		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer                                                       = new HtmlWriter();
			writer.Append(base.GetMonitorHeaderAdditional(format)); 
			// This header cell pairs with the single content cell added in
			// GetMonitorContentAdditional.
			writer.Th("BGP-Data");
			return(writer.ToString());
		}

		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer                                                       = new HtmlWriter();
			writer.Append(base.GetMonitorContentAdditional(format)); 
			// One cell holds BgpData's own monitor rendering.
			writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _bgpData));
			return(writer.ToString());
		}

		#endregion OVERRIDDEN METHODS
		// ================================================================
	}
}
