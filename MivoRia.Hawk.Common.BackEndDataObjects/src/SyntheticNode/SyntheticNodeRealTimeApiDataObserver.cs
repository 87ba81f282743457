/*
 * Holds one real-time API result that is ready to be posted for a synthetic node test, along with
 * its post URL settings, alert groups and request headers. Update builds a
 * SyntheticNodeRealTimeApiData from test results, and UpdateObserver copies the test's post
 * settings. UpdateFromApiData then copies the data's identifying fields, composes the post body
 * from a macro template and drops the data object. WriteNoEndOfRecord and ReadNoEndOfRecord must
 * keep the same field order, and one section depends on _versionRealTime. Randomize fills
 * instances for tests, while Clone, Equals, Clear and GetMonitorContent work on the same fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// SyntheticNodeRealTimeApiDataObserver.
	/// </summary>
	public class SyntheticNodeRealTimeApiDataObserver : BaseApiDataObserver, IEquatable<SyntheticNodeRealTimeApiDataObserver>
	{
		/// <summary>
		/// MinSupportedVersionValue.
		/// </summary>
		public const byte MinSupportedVersionValueRealTime = 5;
		/// <summary>
		/// CurrentVersionValue.
		/// </summary>
		public const byte CurrentVersionValueRealTime = 7;
		/// <summary>
		/// ApiMonitorType: the monitor type of the results posted for the observed API data.
		/// </summary>
		public const AvailableMonitorType ApiMonitorType = AvailableMonitorType.SyntheticNodeApiRealTimeSummary;
		/// <summary>
		/// Prefix for every randomize key below, e.g. RandomizeVersionRealTimeKey becomes
		/// "SyntheticNodeRealTimeApiDataObserver.Version".
		/// </summary>
		private const string ClassName = "SyntheticNodeRealTimeApiDataObserver";
		/// <summary>
		/// RandomizeVersionRealTimeKey.
		/// </summary>
		public const string RandomizeVersionRealTimeKey = ClassName + ".Version";
		/// <summary>
		/// RandomizeActualRuntimeForSNAPIRTKey.
		/// </summary>
		public const string RandomizeActualRuntimeForSNAPIRTKey = ClassName + ".ActualRuntimeForSNAPIRT";
		/// <summary>
		/// RandomizeCountApiAlertGroupItemsKey.
		/// </summary>
		public const string RandomizeCountApiAlertGroupItemsKey = ClassName + ".CountApiAlertGroupItems";
		/// <summary>
		/// RandomizeCountApiRequestHeadersKey.
		/// </summary>
		public const string RandomizeCountApiRequestHeadersKey = ClassName + ".CountApiRequestHeaders";
		/// <summary>
		/// RandomizeHasApiMetricKey.
		/// </summary>
		public const string RandomizeHasApiMetricKey = ClassName + ".HasApiMetric";

		/// <summary>
		/// RandomizeHasHttpMethodKey.
		/// </summary>
		public const string RandomizeHasHttpMethodKey = ClassName + ".HasHttpMethod";

		/// <summary>
		/// RandomizeHttpMethodKey.
		/// </summary>
		public const string RandomizeHttpMethodKey = ClassName + ".HttpMethod";
		/// <summary>
		/// RandomizeIsAlreadyPostedKey.
		/// </summary>
		public const string RandomizeIsAlreadyPostedKey = ClassName + ".IsAlreadyPosted";
		/// <summary>
		/// RandomizeCustomTemplateKey.
		/// </summary>
		public const string RandomizeCustomTemplateKey = ClassName + ".CustomTemplate";
		/// <summary>
		/// Defaults handed to RandomizeUtility in Randomize, each paired with one of the public
		/// keys above.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionRealTime = new RandomizeParameter(RandomizeVersionRealTimeKey, CurrentVersionValueRealTime);
		private static readonly RandomizeParameter RandomizeActualRuntimeForSNAPIRT = new RandomizeParameter(RandomizeActualRuntimeForSNAPIRTKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeCountApiAlertGroupItems = new RandomizeParameter(RandomizeCountApiAlertGroupItemsKey, 0L, 2L);
		private static readonly RandomizeParameter RandomizeCountApiRequestHeader = new RandomizeParameter(RandomizeCountApiRequestHeadersKey, 0L, 2L);
		private static readonly RandomizeParameter RandomizeHasApiMetric = new BooleanRandomizeParameter(RandomizeHasApiMetricKey);
		private static readonly RandomizeParameter RandomizeHasHttpMethod = new BooleanRandomizeParameter(RandomizeHasHttpMethodKey);
		private static readonly RandomizeParameter RandomizeHttpMethod = new RandomizeParameter(RandomizeHttpMethodKey, 13L, 5L, 5L, 36L);
		private static readonly RandomizeParameter RandomizeIsAlreadyPosted = new RandomizeParameter(RandomizeIsAlreadyPostedKey, 0, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeCustomTemplate = new RandomizeParameter(RandomizeCustomTemplateKey, "${documentcomplete}", "${divisionid}", string.Empty);

		/// <summary>
		/// JsonFormat.
		/// The JSON payload.
		/// </summary>
		public const string JsonPayload = "jsonpayload";

		/// <summary>
		/// XmlFormat.
		/// The XML payload.
		/// </summary>
		public const string XmlPayload = "xmlpayload";
		/// <summary>
		/// Macros "${jsonpayload}" and "${xmlpayload}", which UpdateFromApiData expands when no
		/// custom template is set.
		/// </summary>
		private static readonly string JsonPayloadFormat = "${" + JsonPayload + "}";
		private static readonly string XmlPayloadFormat = "${" + XmlPayload + "}";
		/// <summary>
		/// The root element tag of XML data.
		/// </summary>
		public const string XmlRootName = "Result";

		/// <summary>
		/// Restored from the stream by ReadNoEndOfRecord and reset to false by Clear.
		/// </summary>
		private bool _isAlreadyPosted;
		/// <summary>
		/// DateTime.MinValue means unset, and GetMonitorContent leaves the runtime row out in that
		/// case.
		/// </summary>
		private DateTime _actualRuntimeForSNAPIRT = DateTime.MinValue;
		/// <summary>
		/// Written with every record, and it decides which HttpMethod section follows the test id
		/// in the stream.
		/// </summary>
		private byte _versionRealTime = CurrentVersionValueRealTime;
		/// <summary>
		/// Lives only between Update and UpdateFromApiData, which nulls it once the post body has
		/// been composed.
		/// </summary>
		private SyntheticNodeRealTimeApiData _apiData;
		/// <summary>
		/// Caps how many alert group items the copy constructor copies, matching the byte range of
		/// CountApiAlertGroupItems (0 to 255).
		/// </summary>
		private const short MaxApiAlertGroupItemsCount = byte.MaxValue;
		/// <summary>
		/// Gets or sets the ActualRuntimeForSNAPIRT.
		/// </summary>
		public DateTime ActualRuntimeForSNAPIRT
		{
			get { return _actualRuntimeForSNAPIRT; }
			set { _actualRuntimeForSNAPIRT = value; }
		}

		/// <summary>
		/// Gets or sets the ApiDataDivisionId.
		/// </summary>
		public int ApiDataDivisionId { get; set; }

		/// <summary>
		/// Gets or sets the ApiDataMonitorType.
		/// </summary>
		public AvailableMonitorType ApiDataMonitorType { get; set; }

		/// <summary>
		/// Gets or sets the ApiDataReportWindow.
		/// </summary>
		public DateTime ApiDataReportWindow { get; set; }

		/// <summary>
		/// Gets or sets the ApiDataSyntheticLocationId.
		/// </summary>
		public short ApiDataSyntheticLocationId { get; set; }

		/// <summary>
		/// Gets or sets the ApiDataTestId.
		/// </summary>
		public long ApiDataTestId { get; set; }

		/// <summary>
		/// Deep-copied by the copy constructor and only sometimes replaced by Randomize.
		/// </summary>
		private SyntheticNodeWaterfallMetric _apiMetric;

		/// <summary>
		/// Gets or sets the ApiMetric.
		/// </summary>
		public SyntheticNodeWaterfallMetric ApiMetric
		{
			get { return _apiMetric; }
			set { _apiMetric = value; }
		}

		/// <summary>
		/// Gets the CountApiAlertGroupItems.
		/// </summary>
		public byte CountApiAlertGroupItems
		{
			// The count is cast to byte, so it is meaningful for lists of up to 255 items, and a
			// null list counts as 0.
			get { return (byte)(_listApiAlertGroupItems != null ? _listApiAlertGroupItems.Count : 0); }
		}

		/// <summary>
		/// Gets the CountApiRequestHeaders.
		/// </summary>
		public byte CountApiRequestHeaders { get { return (byte)(_listApiRequestHeaders == null ? 0 : _listApiRequestHeaders.Count); } }

		/// <summary>
		/// Gets the HasApiData.
		/// </summary>
		public bool HasApiData { get { return _apiPostData != null; } }

		/// <summary>
		/// Gets or sets the IsAlreadyPosted.
		/// </summary>
		public bool IsAlreadyPosted
		{
			get
			{
				return _isAlreadyPosted;
			}
			set
			{
				_isAlreadyPosted = value;
			}
		}

		/// <summary>
		/// Gets or sets the ListApiAlertGroupItems.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1002")]
		public List<FeederAlertGroupItem> ListApiAlertGroupItems
		{
			get { return _listApiAlertGroupItems; }
			// Assigned by reference; UpdateObserver shares the test's list the same way.
			internal set { _listApiAlertGroupItems = value; }
		}

		/// <summary>
		/// Gets or sets the ListApiRequestHeaders.
		/// </summary>
		public List<FeederAssociatedRequestHeaderFlyweight> ListApiRequestHeaders
		{
			get { return _listApiRequestHeaders; }
			internal set { _listApiRequestHeaders = value; }
		}

		/// <summary>
		/// Gets or sets the CustomTemplate.
		/// </summary>
		public string CustomTemplate
		{
			get { return _customTemplate; }
			internal set { _customTemplate = value; }
		}

		/// <summary>
		/// VersionRealTime.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		public byte VersionRealTime
		{
			get { return _versionRealTime; }
			// Goes through BaseVersionedData.ValidateVersionForReading against
			// CurrentVersionValueRealTime; Randomize uses this setter, while ReadNoEndOfRecord and
			// the copy constructor set the field directly.
			private set { _versionRealTime = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueRealTime); }
		}

		private List<FeederAlertGroupItem> _listApiAlertGroupItems;
		private List<FeederAssociatedRequestHeaderFlyweight> _listApiRequestHeaders;
		private string _customTemplate;

		/// <summary>
		/// Gets or sets the HTTP Method in order to use an own one instead of using the default GET or POST methods selected via Assigned Post Format.
		/// </summary>
		public WinHttpMethod? HttpMethod { get; set; }

		#region API Post Data

		private string _apiPostData;

		/// <summary>
		/// Write-only here; the body is read back through GetPostData.
		/// </summary>
		internal string ApiPostData
		{
			set { _apiPostData = value; }
		}

		#endregion API Post Data

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SyntheticNodeRealTimeApiDataObserver()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public SyntheticNodeRealTimeApiDataObserver(SyntheticNodeRealTimeApiDataObserver copyFrom)
			: base(copyFrom)
		{
			_versionRealTime = copyFrom._versionRealTime;
			_actualRuntimeForSNAPIRT = copyFrom._actualRuntimeForSNAPIRT;

			// The data, the metric, the alert items and the headers are copied as new objects,
			// while strings and value fields are assigned directly.
			if (copyFrom._apiData != null)
			{
				_apiData = new SyntheticNodeRealTimeApiData(copyFrom._apiData);
			}

			_isAlreadyPosted = copyFrom._isAlreadyPosted;

			_apiPostData = copyFrom._apiPostData;
			ApiDataDivisionId = copyFrom.ApiDataDivisionId;
			ApiDataMonitorType = copyFrom.ApiDataMonitorType;
			ApiDataReportWindow = copyFrom.ApiDataReportWindow;
			ApiDataSyntheticLocationId = copyFrom.ApiDataSyntheticLocationId;
			ApiDataTestId = copyFrom.ApiDataTestId;
			HttpMethod = copyFrom.HttpMethod;

			if (copyFrom._apiMetric != null)
			{
				_apiMetric = new SyntheticNodeWaterfallMetric(copyFrom._apiMetric);
			}

			// Copies at most 255 alert items; an empty or null source list leaves this list null
			// rather than empty.
			var cnt = Math.Min(MaxApiAlertGroupItemsCount, copyFrom?._listApiAlertGroupItems?.Count ?? 0);
			if (0 < cnt)
			{
				_listApiAlertGroupItems = new List<FeederAlertGroupItem>(cnt);
				for (var i = 0; i < cnt; i++)
				{
					_listApiAlertGroupItems.Add(new FeederAlertGroupItem(copyFrom._listApiAlertGroupItems[i]));
				}
			}

			// Headers are copied through Clone, and an empty source list also leaves this list
			// null.
			if (copyFrom._listApiRequestHeaders != null && copyFrom._listApiRequestHeaders.Any())
			{
				_listApiRequestHeaders = copyFrom._listApiRequestHeaders.Select(item => (FeederAssociatedRequestHeaderFlyweight)item.Clone()).ToList();
			}

			_customTemplate = copyFrom._customTemplate;
		}

		/// <summary>
		/// Gets the version randomize parameters.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base parameters are always fetched for version 3; this class's version is then
			// applied under RandomizeVersionRealTimeKey.
			IDictionary<string, RandomizeParameter> result = BaseApiDataObserver.GetVersionParameters(3, parameters);
			return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueRealTime, RandomizeVersionRealTimeKey);
		}

		/// <summary>
		/// Clones the instance.
		/// </summary>
		/// <returns>The clone.</returns>
		public override object Clone()
		{
			return new SyntheticNodeRealTimeApiDataObserver(this);
		}

		/// <summary>
		/// WriteNoEndOfRecord.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			// Every field written from here on must match the read order in ReadNoEndOfRecord
			// exactly.
			BinaryFileUtility.WriteCollection1(writer, _listApiAlertGroupItems);

			BinaryFileUtility.WriteObject(writer, _apiData);
			BinaryFileUtility.WriteObject(writer, _apiMetric);
			writer.Write(_versionRealTime);
			writer.Write(_isAlreadyPosted);
			BinaryFileUtility.WriteDateTime(writer, _actualRuntimeForSNAPIRT);

			#region API Post Data

			// Truncates the body to 65535 characters and keeps the truncated text in the field,
			// e.g. a 70000-character body becomes 65535 characters both in the stream and in this
			// instance.
			if (_apiPostData != null && 65535 < _apiPostData.Length)
			{
				_apiPostData = _apiPostData.Substring(0, 65535);
			}
			BinaryFileUtility.WriteVarString2(writer, _apiPostData);

			#endregion API Post Data

			writer.Write(ApiDataDivisionId);
			writer.Write((byte)ApiDataMonitorType);
			BinaryFileUtility.WriteDateTime(writer, ApiDataReportWindow);
			writer.Write(ApiDataSyntheticLocationId);
			writer.Write(ApiDataTestId);
			// Above version 6 a nullable byte for HttpMethod is written. Below 6 a placeholder
			// block is written (an int, two empty strings and a byte). Exactly 6 writes neither.
			if (_versionRealTime > 6)
			{
				BinaryFileUtility.WriteNullable(writer, HttpMethod.HasValue ? (byte?)(byte)HttpMethod.Value : null);
			}
			else if (_versionRealTime < 6)
			{
				writer.Write(0);
				BinaryFileUtility.WriteVarString1(writer, string.Empty);
				BinaryFileUtility.WriteVarString1(writer, string.Empty);
				writer.Write((byte)0);
			}
			// The custom template and request headers come last for every version.
			BinaryFileUtility.WriteVarString2(writer, _customTemplate);
			BinaryFileUtility.WriteCollection1(writer, _listApiRequestHeaders);
		}

		/// <summary>
		/// ReadNoEndOfRecord.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// Mirrors WriteNoEndOfRecord field for field; any change to either method must be made
			// in both.
			BinaryFileUtility.ReadList1(reader, ref _listApiAlertGroupItems);

			BinaryFileUtility.ReadObject(reader, ref _apiData, false);
			BinaryFileUtility.ReadObject(reader, ref _apiMetric, false);
			// Defaults are set first because this instance may be reused, and the values read next
			// overwrite them.
			_actualRuntimeForSNAPIRT = DateTime.MinValue;
			_versionRealTime = SyntheticNodeRealTimeApiDataObserver.MinSupportedVersionValueRealTime;
			_isAlreadyPosted = false; // Must initialize, as this instance could be reused while not having _isAlreadyPosted value.
			_versionRealTime = reader.ReadByte();
			_isAlreadyPosted = reader.ReadBoolean();
			_actualRuntimeForSNAPIRT = BinaryFileUtility.ReadDateTime(reader);
			// The deserialized data object is discarded; only the composed body and the ApiData*
			// fields copied from it are kept.
			_apiData = null;

			#region API Post Data

			BinaryFileUtility.ReadVarString2(reader, ref _apiPostData);

			#endregion API Post Data

			ApiDataDivisionId = reader.ReadInt32();
			ApiDataMonitorType = (AvailableMonitorType)reader.ReadByte();
			ApiDataReportWindow = BinaryFileUtility.ReadDateTime(reader);
			ApiDataSyntheticLocationId = reader.ReadInt16();
			ApiDataTestId = reader.ReadInt64();
			// Cleared first so that records of version 6 or lower leave HttpMethod null.
			HttpMethod = null;
			if (_versionRealTime > 6)
			{
				BinaryFileUtility.ReadNullable(reader, out byte? HttpMethodByte);
				HttpMethod = HttpMethodByte.HasValue ? (WinHttpMethod)HttpMethodByte.Value : (WinHttpMethod?)null;
			}
			else if (_versionRealTime < 6)
			{
				// Placeholder values from versions below 6 are read and thrown away so the stream
				// stays aligned for the template and headers.
				int dummierInt32 = reader.ReadInt32();
				string dummierString = null;
				string dummierInno = null;
				BinaryFileUtility.ReadVarString1(reader, ref dummierString);
				BinaryFileUtility.ReadVarString1(reader, ref dummierInno);
				byte dummierByte = reader.ReadByte();
			}
			BinaryFileUtility.ReadVarString2(reader, ref _customTemplate);
			BinaryFileUtility.ReadList1(reader, ref _listApiRequestHeaders);
		}

		/// <summary>
		/// Equals.
		/// </summary>
		public bool Equals(SyntheticNodeRealTimeApiDataObserver other)
		{
			// Counts are compared before contents, so lists of different length fail here; a null
			// list and an empty list both count as 0. A null and an empty custom template are
			// treated as equal.
			if (
				base.Equals(other) &&
				_versionRealTime.Equals(other._versionRealTime) &&
				_isAlreadyPosted.Equals(other._isAlreadyPosted) &&
				_actualRuntimeForSNAPIRT.Equals(other._actualRuntimeForSNAPIRT) &&
				ObjectUtility.Equals(_apiData, other._apiData) &&
				ObjectUtility.Equals(_apiMetric, other._apiMetric) &&
				HttpMethod == other.HttpMethod &&
				CountApiAlertGroupItems.Equals(other.CountApiAlertGroupItems) &&
				CountApiRequestHeaders.Equals(other.CountApiRequestHeaders) &&
				string.Equals(_apiPostData, other._apiPostData, StringComparison.InvariantCulture) &&

				ApiDataDivisionId.Equals(other.ApiDataDivisionId) &&
				ApiDataMonitorType.Equals(other.ApiDataMonitorType) &&
				ApiDataReportWindow.Equals(other.ApiDataReportWindow) &&
				ApiDataSyntheticLocationId.Equals(other.ApiDataSyntheticLocationId) &&
				ApiDataTestId.Equals(other.ApiDataTestId) &&
				string.Equals(_customTemplate ?? string.Empty, other._customTemplate ?? string.Empty, StringComparison.InvariantCulture))
			{
				var cnt = CountApiAlertGroupItems;
				if (0 < cnt)
				{
					// Sorts both alert lists in place, so their order does not matter for equality
					// but the order of both instances' lists changes.
					_listApiAlertGroupItems.Sort();
					other._listApiAlertGroupItems.Sort();
					for (var i = 0; i < cnt; i++)
					{
						if (!_listApiAlertGroupItems[i].Equals(other._listApiAlertGroupItems[i]))
						{
							return false;
						}
					}
				}
				// Request headers are compared position by position without sorting, so the same
				// headers in another order are unequal.
				cnt = CountApiRequestHeaders;
				for (var i = 0; i < cnt; i++)
				{
					if (!_listApiRequestHeaders[i].Equals(other._listApiRequestHeaders[i]))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Randomize.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The version is chosen first because the HttpMethod step at the end depends on it.
			VersionRealTime = RandomizeUtility.RandomByte(parameters, RandomizeVersionRealTime);

			// Update _apiData.
			_apiData = RandomizeUtility.RandomizeObject<SyntheticNodeRealTimeApiData>(parameters);

			// When no metric is drawn, the previous _apiMetric is kept.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasApiMetric))
			{
				_apiMetric = RandomizeUtility.RandomizeObject<SyntheticNodeWaterfallMetric>(parameters);
			}

			RandomizeUtility.RandomizeList(ref _listApiAlertGroupItems, RandomizeUtility.RandomByte(parameters, RandomizeCountApiAlertGroupItems), true);

			_isAlreadyPosted = RandomizeUtility.RandomBoolean(parameters, RandomizeIsAlreadyPosted);
			_actualRuntimeForSNAPIRT = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeForSNAPIRT);

			// Update after updating _apiData.
			UpdateFromApiData();

			if (PostFormatType == AvailableApiPostFormatType.Customized)
			{
				_customTemplate = RandomizeUtility.RandomString(parameters, RandomizeCustomTemplate);
			}

			RandomizeUtility.RandomizeList(ref _listApiRequestHeaders, RandomizeUtility.RandomByte(parameters, RandomizeCountApiRequestHeader), true);
			// HttpMethod is only randomized for versions above 6, the only ones that serialize it.
			if (_versionRealTime > 6 && RandomizeUtility.RandomBoolean(parameters, RandomizeHasHttpMethod))
			{
				HttpMethod = (WinHttpMethod)RandomizeUtility.RandomByte(parameters, RandomizeHttpMethod);
			}
		}

		/// <summary>
		/// GetMonitorContent.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			// Builds an HTML key/value table, adding this class's rows after the base class
			// content.
			var sb = new HtmlWriter();
			sb.Append(base.GetMonitorContent(format));

			sb.TableKeyValueRecord("Is-Already-Posted?", _isAlreadyPosted);

			if (!_actualRuntimeForSNAPIRT.Equals(DateTime.MinValue))
			{
				sb.TableKeyValueRecord("Actual-Runtime-for-SNAPIRT (UTC)", _actualRuntimeForSNAPIRT.GetString(DateTimeUtility.Format.ISO8601));
			}

			#region API Alert Group Items

			if (0 < CountApiAlertGroupItems)
			{
				sb.TableKeyValueRecord("API-Alert-Group-Items", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listApiAlertGroupItems, -1));
			}

			#endregion API Alert Group Items

			#region API Data

			if (_apiData != null)
			{
				// "&nbsp;" fills cells whose object is null so the table keeps its shape.
				sb.TableKeyValueRecord("API-Data", _apiData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _apiData) : "&nbsp;");
			}

			#endregion API Data

			sb.TableKeyValueRecord("API-Data-Division-ID", ApiDataDivisionId)
				.TableKeyValueRecord("API-Data-Monitor-Type", ApiDataMonitorType)
				.TableKeyValueRecord("API-Data-Report-Window (UTC)", ApiDataReportWindow.GetString(DateTimeUtility.Format.ISO8601WithMilliseconds))
				.TableKeyValueRecord("API-Data-Synthetic-Location-ID", ApiDataSyntheticLocationId)
				.TableKeyValueRecord("API-Data-Test-ID", ApiDataTestId);

			if (HttpMethod.HasValue)
			{
				sb.TableKeyValueRecord("HTTP-Method", HttpMethod.Value);
			}

			#region API Metric

			sb.TableKeyValueRecord("API-Metric", _apiMetric != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _apiMetric) : "&nbsp;");

			#endregion API Metric

			#region API Custom Template

			sb.TableKeyValueRecord("API-Custom-Template", _customTemplate ?? "&nbsp;");

			#endregion API Custom Template

			return sb.ToString();
		}
		/// <summary>
		/// Gets the Post Data.
		/// Format can be JSON or XML.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031")]
		public override string GetPostData()
		{
			// Null until Update, ReadNoEndOfRecord or the copy constructor supplies a body; Clear
			// resets it to null.
			return _apiPostData;
		}

		/// <summary>
		/// Clear.
		/// </summary>
		public override void Clear()
		{
			// Resets the same fields that ReadNoEndOfRecord restores, except _versionRealTime,
			// which keeps its value.
			base.Clear();
			_actualRuntimeForSNAPIRT = DateTime.MinValue;
			_apiData = null;
			_apiMetric = null;
			_isAlreadyPosted = false;
			_listApiAlertGroupItems = null;
			_listApiRequestHeaders = null;
			_apiPostData = null;
			ApiDataDivisionId = 0;
			ApiDataMonitorType = AvailableMonitorType.Unknown;
			ApiDataReportWindow = DateTime.MinValue;
			ApiDataSyntheticLocationId = 0;
			ApiDataTestId = 0;
			_customTemplate = null;
			HttpMethod = null;
		}

		#region Update

		/// <summary>
		/// Updates from a test.
		/// Should be called after finish testing the result objects.
		/// Return true if test should be posted. if update returns true the test is posted.
		/// </summary>
		public bool Update(Results results, SyntheticNodeTest test, SyntheticNodeConfigurationData configData)
		{
			// A fresh data object is made on each call. If its Update returns false,
			// UpdateObserver is skipped and the previous body and settings stay as they were.
			_apiData = new SyntheticNodeRealTimeApiData();
			var update = _apiData.Update(results, test, configData);
			if (update)
			{
				UpdateObserver(results, test);
			}
			return update;
		}

		/// <summary>
		/// Updates from a test.
		/// Should be called after finish testing the result objects.
		/// Return true if test should be posted. if update returns true the test is posted.
		/// </summary>
		public bool Update(Results results, FeederDivision division, FeederTest test, FeederSyntheticLocation location)
		{
			_apiData = new SyntheticNodeRealTimeApiData();
			// This overload passes the observer itself to the data and no test to UpdateObserver,
			// so the URL, the format, the template and both lists are left unchanged.
			var update = _apiData.Update(this, results, division, test, location);
			if (update)
			{
				UpdateObserver(results, null);
			}
			return update;
		}

		private void UpdateObserver(Results results, SyntheticNodeTest test)
		{
			// Stamps the primary result's actual runtime and the current UTC time before any test
			// settings are applied.
			_actualRuntimeForSNAPIRT = results.PrimaryBaseSyntheticNodeTestResults.ActualRuntime;
			CreateTimestampUtc = DateTime.UtcNow;

			if (test != null)
			{
				Url = test.ApiPostUrlRealTime;
				PostFormatType = test.ApiPostUrlRealTimeFormatType;
				// >>> Customized Format.
				if (!SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(test.MonitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
				{
					_customTemplate = test.CustomizedFormatData;
					if (!string.IsNullOrEmpty(_customTemplate) && PostFormatType == AvailableApiPostFormatType.Customized)
					{
						PostFormatType = test.CustomizedFormatType;
					}
				}
				else if (PostFormatType == AvailableApiPostFormatType.Customized)
				{
					// BGP tests do not use customized templates here, so a Customized format falls
					// back to Manual and _customTemplate is left as it was.
					PostFormatType = AvailableApiPostFormatType.Manual;
				}
				// <<< Customized Format.

				CountPushAttemptsBeforeAlert = test.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
				// Both lists are shared by reference with the test, so changes on either side show
				// on the other.
				_listApiAlertGroupItems = test.ListApiRealTimeSummaryAlertGroupItems;
				_listApiRequestHeaders = test.ListApiRealTimeSummaryRequestHeaders;
			}

			UpdateFromApiData();
		}

		private void UpdateFromApiData()
		{
			if (_apiData == null)
			{
				return;
			}
			ApiDataDivisionId = _apiData.DivisionId;
			ApiDataMonitorType = _apiData.MonitorType;
			ApiDataReportWindow = _apiData.ReportWindow;
			ApiDataSyntheticLocationId = _apiData.SyntheticLocationId;
			ApiDataTestId = _apiData.TestId;

			// Picks the template. An empty template with the Xml format gives "${xmlpayload}", and
			// any other format gives "${jsonpayload}", e.g. a Json test with no template expands
			// "${jsonpayload}" through _apiData.HandleMacros.
			var macro = string.IsNullOrEmpty(_customTemplate) ?
				(PostFormatType == AvailableApiPostFormatType.Xml ? XmlPayloadFormat : JsonPayloadFormat) :
				_customTemplate;

			var postData = string.Empty;
			if (macro != null)
			{
				postData = StringUtility.ComposeMacroData(macro, _apiData.HandleMacros);
			}

			// The XML declaration and a CRLF are prepended whenever the format is Xml, custom
			// templates included.
			if (PostFormatType == AvailableApiPostFormatType.Xml)
			{
				postData = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + postData;
			}

			_apiPostData = postData;

			// Dropping the data object after composing means HasApiData and GetPostData depend
			// only on _apiPostData from here on.
			_apiData = null;
		}

		#endregion Update

		/// <summary>
		/// Generates the real-time API request header from the ListApiRequestHeaders.
		/// </summary>
		public string GenerateApiRealTimeRequestHeader()
		{
			// Returns null when the list is null and an empty string when it is empty; otherwise
			// each header gives one "Name: Value" line ending in CRLF, e.g. "A: 1\r\nB: 2\r\n".
			string requestHeaders = null;

			if (_listApiRequestHeaders != null)
			{
				var sb = new StringBuilder();
				foreach (FeederAssociatedRequestHeaderFlyweight item in _listApiRequestHeaders)
				{
					sb.Append(item.HeaderName + ": " + item.RequestValue + "\r\n");
				}
				requestHeaders = sb.ToString();
			}

			return requestHeaders;
		}
	}
}
