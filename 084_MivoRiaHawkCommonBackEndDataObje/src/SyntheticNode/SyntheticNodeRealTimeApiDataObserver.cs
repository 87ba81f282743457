using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	///   This class acts as an Observer of when a SyntheticNodeRealTimeApiData object is available for testing, etc. and
	///   takes ownership of the object.
	/// </summary>
	public class SyntheticNodeRealTimeApiDataObserver : BaseApiDataObserver, IEquatable<SyntheticNodeRealTimeApiDataObserver>
	{
		/// <summary>
		///   Versions before this value, and the respective object format changes, are no longer supported.
		/// </summary>
		public const byte MinSupportedVersionValueRealTime = 5;

		/// <summary>
		///   The current version of this object.
		/// </summary>
		public const byte CurrentVersionValueRealTime = 7;

		/// <summary>
		/// Randomize keys are built from this prefix, so renaming the class constant changes every
		/// key that test parameter sets look up.
		/// </summary>
		private const string ClassName = "SyntheticNodeRealTimeApiDataObserver";
		public const string RandomizeVersionRealTimeKey = ClassName + ".Version";
		public const string RandomizeActualRuntimeForSNAPIRTKey = ClassName + ".ActualRuntimeForSNAPIRT";
		public const string RandomizeCountApiAlertGroupItemsKey = ClassName + ".CountApiAlertGroupItems";
		public const string RandomizeCountApiRequestHeadersKey = ClassName + ".CountApiRequestHeaders";
		public const string RandomizeHasApiMetricKey = ClassName + ".HasApiMetric";
		public const string RandomizeHasHttpMethodKey = ClassName + ".HasHttpMethod";
		public const string RandomizeHttpMethodKey = ClassName + ".HttpMethod";
		public const string RandomizeIsAlreadyPostedKey = ClassName + ".IsAlreadyPosted";
		public const string RandomizeCustomTemplateKey = ClassName + ".CustomTemplate";
		public const string JsonPayload = "jsonpayload";
		public const string XmlPayload = "xmlpayload";
		public const string XmlRootName = "Result";
		/// <summary>
		/// Both item counts are exposed as a byte, so lists are kept to at most 255 entries.
		/// </summary>
		private const short MaxApiAlertGroupItemsCount = 255;

        #region Private Fields

        private byte _versionRealTime = CurrentVersionValueRealTime;
        private DateTime _actualRuntimeForSNAPIRT;
        private List<FeederAlertGroupItem> _listApiAlertGroupItems;
        private List<FeederAssociatedRequestHeaderFlyweight> _listApiRequestHeaders;
        private string _customTemplate;
        private SyntheticNodeRealTimeApiData _apiData;
        private SyntheticNodeWaterfallMetric _apiMetric;
        private string _apiPostData;
		private bool _isAlreadyPosted;

        #endregion

        #region Public Properties

		/// <summary>
		///  The date in UTC when the test ran.
		/// </summary>
		public DateTime ActualRuntimeForSNAPIRT
		{
			get { return _actualRuntimeForSNAPIRT; }
			set { _actualRuntimeForSNAPIRT = value; }
		}

		/// <summary>
		///   The Division ID of the Synthetic Node.
		/// </summary>
		public int ApiDataDivisionId{get;set;}

		/// <summary>
		///   The Monitor type of the Synthetic Node.
		/// </summary>
		public AvailableMonitorType ApiDataMonitorType{get;set;}

		/// <summary>
		///   the ReportWindow when the data was reported.
		/// </summary>
		public DateTime ApiDataReportWindow{get;set;}

		/// <summary>
		///   The Synthetic Location ID of the Synthetic Node.
		/// </summary>
		public short ApiDataSyntheticLocationId{get;set;}

		/// <summary>
		///   The Test ID of the Synthetic Node.
		/// </summary>
		public long ApiDataTestId{get;set;}

		/// <summary>
		///   Gets or Sets the API Waterfall Metric.
		/// </summary>
		/// <value>
		///   The API Waterfall Metric.
		/// </value>
		public SyntheticNodeWaterfallMetric ApiMetric
		{
			get{return _apiMetric;}
			set{_apiMetric = value;}
		}

		/// <summary>
		///   Gets the count of the Alert Group Items.
		/// </summary>
		/// <value>
		///   The count of the Alert Group Items.
		/// </value>
		public byte CountApiAlertGroupItems
		{
			get
			{
				// The cast to byte wraps, so a list of 256 items reports 0 and 300 reports 44.
				// Equals, serialization decisions and monitor output all use this count.
				return (byte) (_listApiAlertGroupItems == null ? 0 : _listApiAlertGroupItems.Count);
			}
		}

		/// <summary>
		///   Gets the count of the Request Headers.
		/// </summary>
		/// <value>
		///   The count of the Request Headers.
		/// </value>
		public byte CountApiRequestHeaders
		{
			get { return (byte) (_listApiRequestHeaders == null ? 0 : _listApiRequestHeaders.Count); }
		}

        /// <summary>
        ///   Gets a value indicating whether this object has ApiData.
        /// </summary>
        /// <value>
        ///   [true] if this object has ApiPostData, otherwise [false].
        /// </value>
        public bool HasApiData
        {
            // True once UpdateFromApiData has built the payload, even when the payload is an empty
            // string.
            get { return _apiPostData != null; }
        }

        /// <summary>
        ///   Is the observer already posted?
        /// </summary>
        public bool IsAlreadyPosted
        {
            get { return _isAlreadyPosted; }
            set { _isAlreadyPosted = value; }
        }

		/// <summary>
		///   Gets the list of API Alert Group Items.
		/// </summary>
		/// <value>
		///   List of API Alert Group Items.
		/// </value>
		public List<FeederAlertGroupItem> ListApiAlertGroupItems
		{
            get { return _listApiAlertGroupItems; }
            internal set { _listApiAlertGroupItems = value; }
		}

		/// <summary>
		///   Gets the list of API Request Headers.
		/// </summary>
		/// <value>
		///   List of API Request Headers.
		/// </value>
		public List<FeederAssociatedRequestHeaderFlyweight> ListApiRequestHeaders
		{
            get { return _listApiRequestHeaders; }
            internal set { _listApiRequestHeaders = value; }
		}

        /// <summary>
        ///   Gets the customtemplate.
        /// </summary>
        /// <value>
        ///   The customtemplate.
        /// </value>
        public string CustomTemplate
        {
            get { return _customTemplate; }
            internal set { _customTemplate = value; }
        }

        /// <summary>
        ///   The version number of the real time underlying object.
        /// </summary>
        public byte VersionRealTime
        {
            get { return _versionRealTime; }
            // Only Randomize uses this setter, so a randomized version goes through the same read
            // validation as a stored one.
            private set { _versionRealTime = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueRealTime); }
        }

       /// <summary>
       ///  Gets or sets the HTTP method (verb) to use.
       /// </summary>
       public WinHttpMethod? HttpMethod { get; set; }
       #endregion

       #region Constructors

		/// <summary>
		///   Default constructor.
		/// </summary>
		public SyntheticNodeRealTimeApiDataObserver()
		{
        }


		/// <summary>
		///   Copy constructor
		/// </summary>
		/// <param name="copyFrom"> The object to copy from. </param>
		public SyntheticNodeRealTimeApiDataObserver(SyntheticNodeRealTimeApiDataObserver copyFrom)
			: base(copyFrom)
		{
			// The version is copied, not reset to current, so a copy serializes in the same layout
			// as its source.
			_versionRealTime = copyFrom._versionRealTime;
			_actualRuntimeForSNAPIRT = copyFrom._actualRuntimeForSNAPIRT;
			if (copyFrom._apiData != null)
				_apiData = new SyntheticNodeRealTimeApiData(copyFrom._apiData);
			_isAlreadyPosted = copyFrom._isAlreadyPosted;
			// Strings are immutable, so sharing the payload reference with the source is enough.
			_apiPostData = copyFrom._apiPostData;
			ApiDataDivisionId = copyFrom.ApiDataDivisionId;
			ApiDataMonitorType = copyFrom.ApiDataMonitorType;
			ApiDataReportWindow = copyFrom.ApiDataReportWindow;
			ApiDataSyntheticLocationId = copyFrom.ApiDataSyntheticLocationId;
			ApiDataTestId = copyFrom.ApiDataTestId;
			HttpMethod = copyFrom.HttpMethod;
			if (copyFrom._apiMetric != null)
				_apiMetric = new SyntheticNodeWaterfallMetric(copyFrom._apiMetric);
			// At most 255 alert group items are copied, which matches the byte count. Any items
			// beyond that are dropped from the copy.
			int netCnt = Math.Min((int) 255, copyFrom?._listApiAlertGroupItems?.Count ?? 0);
			if (0 < netCnt)
			{
				_listApiAlertGroupItems = new List<FeederAlertGroupItem>(netCnt);
				for (int i = 0; i < netCnt; i++)
				{
					_listApiAlertGroupItems.Add(new FeederAlertGroupItem(copyFrom._listApiAlertGroupItems[i]));
				}
			}
			// An empty header list in the source leaves this copy's list null. Equals still
			// matches the two, because both counts are 0.
			if (copyFrom._listApiRequestHeaders != null && copyFrom._listApiRequestHeaders.Any())
				_listApiRequestHeaders = copyFrom._listApiRequestHeaders.Select(item => (FeederAssociatedRequestHeaderFlyweight) item.Clone()).ToList();
			_customTemplate = copyFrom._customTemplate;
		}

        #endregion

		#region static

        private static readonly RandomizeParameter RandomizeVersionRealTime = new RandomizeParameter($"{ClassName}.Version", CurrentVersionValueRealTime);
		private static readonly RandomizeParameter RandomizeActualRuntimeForSNAPIRT = new RandomizeParameter($"{ClassName}.ActualRuntimeForSNAPIRT", 0, 100);
		private static readonly RandomizeParameter RandomizeCountApiAlertGroupItems = new RandomizeParameter($"{ClassName}.CountApiAlertGroupItems", 0, 2);
		private static readonly RandomizeParameter RandomizeCountApiRequestHeader = new RandomizeParameter($"{ClassName}.CountApiRequestHeaders", 0, 2);
		private static readonly RandomizeParameter RandomizeHasApiMetric = new BooleanRandomizeParameter($"{ClassName}.HasApiMetric");
		private static readonly RandomizeParameter RandomizeHasHttpMethod = new BooleanRandomizeParameter($"{ClassName}.HasHttpMethod");
        /// <summary>
        /// RandomByte picks from these values, so only they can become HttpMethod during
        /// randomization.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHttpMethod = new RandomizeParameter($"{ClassName}.HttpMethod", 13, 5, 5, 36);
        private static readonly RandomizeParameter RandomizeIsAlreadyPosted = new RandomizeParameter($"{ClassName}.IsAlreadyPosted", (long) 0, (long) 0, (long) 0, (long) 0, (long) 1);
		private static readonly RandomizeParameter RandomizeCustomTemplate = new RandomizeParameter($"{ClassName}.CustomTemplate", "${documentcomplete}", "${divisionid}", string.Empty);

#pragma warning disable CA1802 // Use literals where appropriate
        /// <summary>
        /// These macros are expanded by ComposeMacroData through the api data's macro handler when
        /// no custom template is set.
        /// </summary>
        private static readonly string JsonPayloadFormat = "${jsonpayload}";
        private static readonly string XmlPayloadFormat = "${xmlpayload}";
#pragma warning restore CA1802

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Base parameters are resolved first, and then the real-time version key is applied on
			// top of them.
			var list = BaseApiDataObserver.GetVersionParameters(3, parameters);
			return RandomizeUtility.GetVersionParameters(version, list, CurrentVersionValueRealTime, RandomizeVersionRealTimeKey);
		}

		/// <summary>
		///   Used to Create a copy object from an existing.  Same as the copy constructor.
		/// </summary>
		/// <returns> An identical object to the object being cloned. </returns>
		public override object Clone()
		{
			return new SyntheticNodeRealTimeApiDataObserver(this);
		}

        #endregion

        #region public methods

		/// <summary>
		///   Write this instance to the writer, with no end of record.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// The field order must match ReadNoEndOfRecord exactly. Any change needs a version
			// bump and matching branches on both sides.
			base.WriteNoEndOfRecord(writer);
			writer.WriteCollection1(_listApiAlertGroupItems);
			writer.WriteObject(_apiData);
			writer.WriteObject(_apiMetric);
			writer.Write(_versionRealTime);
			writer.Write(_isAlreadyPosted);
			writer.WriteDateTime(_actualRuntimeForSNAPIRT);
			// This keeps the payload within ushort range and shortens the stored value on this
			// instance as a side effect. For example, a 70000-character payload becomes 65535
			// characters.
			if ((_apiPostData?.Length ?? 0) > ushort.MaxValue)
				_apiPostData = _apiPostData.Substring(0, ushort.MaxValue);
			writer.WriteVarString2(_apiPostData);
			writer.Write(ApiDataDivisionId);
			writer.Write((byte) ApiDataMonitorType);
			writer.WriteDateTime(ApiDataReportWindow);
			writer.Write(ApiDataSyntheticLocationId);
			writer.Write(ApiDataTestId);
			// Version 7 and later write a nullable HTTP method, and versions 5 to 6 write
			// placeholder fields. Version 6 writes neither, so the reader must branch on the same
			// version values.
			if (_versionRealTime > 6)
				writer.WriteNullable((byte?) (HttpMethod));
			else if (_versionRealTime < 6)
			{
				writer.Write((int) 0);
				writer.WriteVarString1(string.Empty);
				writer.WriteVarString1(string.Empty);
				writer.Write((byte) 0);
			}
			writer.WriteVarString2(_customTemplate);
			writer.WriteCollection1(_listApiRequestHeaders);
		}

		/// <summary>
		///   Reads from reader until the end of record is read.
		/// </summary>
		/// <param name="reader"> </param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// The read order mirrors WriteNoEndOfRecord. The version byte comes after the nested
			// objects, so nothing before it can depend on the version.
			reader.ReadList1(ref _listApiAlertGroupItems);
			reader.ReadObject(ref _apiData, false);
			reader.ReadObject(ref _apiMetric, false);
			_actualRuntimeForSNAPIRT = DateTime.MinValue;
			_versionRealTime = MinSupportedVersionValueRealTime;
			_isAlreadyPosted = false;
			_versionRealTime = reader.ReadByte();
			_isAlreadyPosted = reader.ReadBoolean();
			_actualRuntimeForSNAPIRT = reader.ReadDateTime();
			// The api data bytes are read only to advance the stream. The post payload below
			// already holds its expanded content, so the object is dropped just as it is after
			// UpdateFromApiData.
			_apiData = null;
			reader.ReadVarString2(ref _apiPostData);
			ApiDataDivisionId = reader.ReadInt32();
			ApiDataMonitorType = (AvailableMonitorType) reader.ReadByte();
			ApiDataReportWindow = reader.ReadDateTime();
			ApiDataSyntheticLocationId = reader.ReadInt16();
			ApiDataTestId = reader.ReadInt64();
            // HttpMethod stays null for every version up to 6.
            HttpMethod = null;
			if (_versionRealTime > 6)
			{
				reader.ReadNullable(out byte? httpMethod);
				HttpMethod = (WinHttpMethod?) httpMethod;
			}
			else if (_versionRealTime < 6)
			{
				// ignore some stuff
				int ignoredSubType = reader.ReadInt32();
				string ignoredContentType = null;
				string ignoredCustomizedFormatData = null;
				reader.ReadVarString1(ref ignoredContentType);
				reader.ReadVarString1(ref ignoredCustomizedFormatData);
				byte ignoredType = reader.ReadByte();
			}
			reader.ReadVarString2(ref _customTemplate);
			reader.ReadList1(ref _listApiRequestHeaders);
		}

        /// <summary>
        ///   Returns [true] if the specified other instance is equal to this instance.
        /// </summary>
        public bool Equals(SyntheticNodeRealTimeApiDataObserver other)
        {
            bool rv;
            // Null and empty custom templates are treated as equal here.
            if (base.Equals(other) && _versionRealTime.Equals(other._versionRealTime)
                && _isAlreadyPosted.Equals(other._isAlreadyPosted)
                && _actualRuntimeForSNAPIRT.Equals(other._actualRuntimeForSNAPIRT)
                && ObjectUtility.Equals(_apiData, other._apiData)
                && ObjectUtility.Equals(_apiMetric, other._apiMetric)
                && HttpMethod == other.HttpMethod
                && CountApiAlertGroupItems.Equals(other.CountApiAlertGroupItems)
                && CountApiRequestHeaders.Equals(other.CountApiRequestHeaders)
                && string.Equals(_apiPostData, other._apiPostData, StringComparison.Ordinal)
                && ApiDataDivisionId.Equals(other.ApiDataDivisionId)
                && ApiDataMonitorType.Equals(other.ApiDataMonitorType)
                && ApiDataReportWindow.Equals(other.ApiDataReportWindow)
                && ApiDataSyntheticLocationId.Equals(other.ApiDataSyntheticLocationId)
                && ApiDataTestId.Equals(other.ApiDataTestId)
                && string.Equals(_customTemplate ?? string.Empty, other._customTemplate ?? string.Empty, StringComparison.Ordinal))
            {
                rv = true;
            }
            else
            {
                rv = false;
            }

			if (rv)
			{
				// agi must sort
				int cnt = CountApiAlertGroupItems;
				if (0 < cnt)
				{
					// Both lists are sorted in place, so calling Equals reorders the alert group
					// items of this instance and of other. The counts were already found equal
					// above, so indexing other is in range.
					_listApiAlertGroupItems.Sort();
					other._listApiAlertGroupItems.Sort();
					for (int i = 0; i < cnt; i++)
					{
						rv = _listApiAlertGroupItems[i].Equals(other._listApiAlertGroupItems[i]);
						if (!rv)
							break;
					}
				}
			}
			if (rv)
			{
				// Request headers are compared by position without sorting, so the same headers in
				// a different order are not equal.
				int cnt = CountApiRequestHeaders;
				for (int i = 0; i < cnt; i++)
				{
					rv = _listApiRequestHeaders[i].Equals(other._listApiRequestHeaders[i]);
					if (!rv)
						break;
				}
			}
            return rv;
        }

		/// <summary>
		///   Fills this instance with random values, typically for testing.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// The version is chosen first, because the HttpMethod branch below depends on it to
			// stay consistent with serialization.
			VersionRealTime = RandomizeUtility.RandomByte(parameters, RandomizeVersionRealTime);
			_apiData = RandomizeUtility.RandomizeObject<SyntheticNodeRealTimeApiData>(parameters);
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasApiMetric))
				_apiMetric = RandomizeUtility.RandomizeObject<SyntheticNodeWaterfallMetric>(parameters);
			RandomizeUtility.RandomizeList(ref _listApiAlertGroupItems, RandomizeUtility.RandomByte(parameters, RandomizeCountApiAlertGroupItems), true);
			_isAlreadyPosted = RandomizeUtility.RandomBoolean(parameters, RandomizeIsAlreadyPosted);
			_actualRuntimeForSNAPIRT = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeForSNAPIRT);
			// This needs _apiData and PostFormatType to be set already. It builds the payload and
			// then clears _apiData.
			UpdateFromApiData();
			// The custom template is randomized after the payload is built, so it does not feed
			// into _apiPostData.
			if (PostFormatType == AvailableApiPostFormatType.Custom)
				_customTemplate = RandomizeUtility.RandomString(parameters, RandomizeCustomTemplate);
			RandomizeUtility.RandomizeList(ref _listApiRequestHeaders, RandomizeUtility.RandomByte(parameters, RandomizeCountApiRequestHeader), true);
			// HttpMethod is only set for versions that serialize it. Otherwise it would not
			// round-trip through write and read.
			if (_versionRealTime > 6)
			{
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasHttpMethod))
					HttpMethod = (WinHttpMethod) RandomizeUtility.RandomByte(parameters, RandomizeHttpMethod);
			}
		}

		/// <summary>
		///   Returns the contents of this monitor object.  Used to display information about this instance.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			html.Append(base.GetMonitorContent(format));
			html.TableKeyValueRecord("Is-Already-Posted?", _isAlreadyPosted);
			// MinValue stands for "not set" and is left out of the display.
			if (!_actualRuntimeForSNAPIRT.Equals(DateTime.MinValue))
				html.TableKeyValueRecord("Actual-Runtime-for-SNAPIRT (UTC)", _actualRuntimeForSNAPIRT.GetString(DateTimeUtility.Format.LegacyDateTimeNoColons));
			if (0 < CountApiAlertGroupItems)
			{
				html.TableKeyValueRecord("API-Alert-Group-Items", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listApiAlertGroupItems, -1));
			}
			if (_apiData != null)
			{
				html.TableKeyValueRecord("API-Data", _apiData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _apiData) : "&nbsp;");
			}
			html.TableKeyValueRecord("API-Data-Division-ID", ApiDataDivisionId)
				.TableKeyValueRecord("API-Data-Monitor-Type", ApiDataMonitorType)
				.TableKeyValueRecord("API-Data-Report-Window (UTC)", ApiDataReportWindow.GetString(DateTimeUtility.Format.LegacyDateTime))
				.TableKeyValueRecord("API-Data-Synthetic-Location-ID", ApiDataSyntheticLocationId)
				.TableKeyValueRecord("API-Data-Test-ID", ApiDataTestId);

			if (HttpMethod.HasValue)
				html.TableKeyValueRecord("HTTP-Method", HttpMethod.Value);
			html.TableKeyValueRecord("API-Metric", _apiMetric != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _apiMetric) : "&nbsp;");
			html.TableKeyValueRecord("API-Custom-Template", _customTemplate ?? "&nbsp;");
			return html.ToString();
		}

		/// <summary>
		///   Returns the Post Data if any, otherwise null.
		/// </summary>
		/// <returns> Null or the Post Data for the observer </returns>
		public override string GetPostData()
		{
			return _apiPostData;
		}

		/// <summary>
		///   Clears/Initializes this object so it is in a default uninitialized state.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_actualRuntimeForSNAPIRT = DateTime.MinValue;
			_apiData = null;
			_apiMetric = null;
			_isAlreadyPosted = false;
			_listApiAlertGroupItems = null;
			_listApiRequestHeaders = null;
			_apiPostData = null;
			ApiDataDivisionId = 0;
			ApiDataMonitorType = 0;
			ApiDataReportWindow = DateTime.MinValue;
			ApiDataSyntheticLocationId = 0;
			ApiDataTestId = 0;
			_customTemplate = null;
            HttpMethod = null;
        }

        #endregion

        #region Class Specific Methods

		/// <summary>
		///   Create the list of items that belong in the array the APIPOST is going to post.
		///   Updates the object so IsValid will return true in the future.
		/// </summary>
		/// <returns> True if the update succeeded, otherwise false. </returns>
		public bool Update(Results results, SyntheticNodeTest test, SyntheticNodeConfigurationData configData)
		{
			// A fresh data object is created on every call, so results from an earlier update
			// never carry over.
			_apiData = new SyntheticNodeRealTimeApiData();
			bool rv = _apiData.Update(results, test, configData);
			if (rv)
				UpdateObserver(results, test);
            return rv;
        }

		/// <summary>
		///   Create the list of items that belong in the array the APIPOST is going to post.
		///   Updates the object so IsValid will return true in the future.
		/// </summary>
		/// <returns> True if the update succeeded, otherwise false. </returns>
		public bool Update(Results results, FeederDivision division, FeederTest test, FeederSyntheticLocation location)
		{
			_apiData = new SyntheticNodeRealTimeApiData();
			bool rv = _apiData.Update(this, results, division, test, location);
			if (rv)
				UpdateObserver(results, null);
            return rv;
        }

		private void UpdateObserver(Results results, SyntheticNodeTest test)
		{
			_actualRuntimeForSNAPIRT = results.PrimaryBaseSyntheticNodeTestResults.ActualRuntime;
			// The creation time is stamped when the result is prepared, not when the test ran.
			CreateTimestampUtc = DateTime.UtcNow;
			if (test is not null)
			{
				Url = test.ApiPostUrlRealTime;
				PostFormatType = test.ApiPostUrlRealTimeFormatType;
				// Custom templates are honoured only for tests with no synthetic BGP monitor type
				// flags.
				if (!SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(test.MonitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp))
				{
					// add custom template stuff
					_customTemplate = test.CustomizedFormatData;
					if (!string.IsNullOrEmpty(_customTemplate) && PostFormatType == AvailableApiPostFormatType.Custom)
						PostFormatType = test.CustomizedFormatType;
				}
				else if (PostFormatType == AvailableApiPostFormatType.Custom)
				{
					// BGP tests cannot use a custom template, so Custom falls back to Json.
					PostFormatType = AvailableApiPostFormatType.Json;
				}
				CountPushAttemptsBeforeAlert = test.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
				// The test's lists are shared by reference, not copied.
				_listApiAlertGroupItems = test.ListApiRealTimeSummaryAlertGroupItems;
				_listApiRequestHeaders = test.ListApiRealTimeSummaryRequestHeaders;
			}
			UpdateFromApiData();
		}

		private void UpdateFromApiData()
		{
			// _apiData is nulled once the payload is built, so a second call does nothing until
			// Update supplies new data.
			if (_apiData == null)
				return; // already done
			ApiDataDivisionId = _apiData.DivisionId;
			ApiDataMonitorType = _apiData.MonitorType;
			ApiDataReportWindow = _apiData.ReportWindow;
			ApiDataSyntheticLocationId = _apiData.SyntheticLocationId;
			ApiDataTestId = _apiData.TestId;
			string template;
			// An empty template counts as no template, and the format then picks the XML or JSON
			// macro.
			if (string.IsNullOrEmpty(_customTemplate))
			{
				if (PostFormatType == AvailableApiPostFormatType.Xml)
					template = XmlPayloadFormat;
				else
					template = JsonPayloadFormat;
			}
			else
			{
				template = _customTemplate;
			}
			string value = string.Empty;
			if (template is not null)
				value = StringUtility.ComposeMacroData(template, _apiData.HandleMacros);
			// The XML declaration is added to whatever the template produced, custom templates
			// included, whenever the format is Xml.
			if (PostFormatType == AvailableApiPostFormatType.Xml)
				value = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + value;
			_apiPostData = value;
			// Releasing the data object here means later reads of the Api fields come from the
			// copies made above.
			_apiData = null; // clear as this takes up too much space
		}

		/// <summary>
		/// Each header becomes "Name: Value\r\n". For example, two headers give "A: 1\r\nB: 2\r\n".
		/// A null list returns null, while an empty list returns an empty string.
		/// </summary>
		public string GenerateApiRealTimeRequestHeader()
		{
			string requestHeader = null;
			if (_listApiRequestHeaders != null)
			{
				var headerBuffer = new StringBuilder();
				foreach (var headers in _listApiRequestHeaders)
				{
					var requestHeaderName = headers.HeaderName;
					var requestHeaderValue = headers.RequestValue;
					headerBuffer.Append($"{requestHeaderName}: {requestHeaderValue}\r\n");
				}
				requestHeader = headerBuffer.ToString();
			}
			return requestHeader;
		}

		#endregion
	}
}
