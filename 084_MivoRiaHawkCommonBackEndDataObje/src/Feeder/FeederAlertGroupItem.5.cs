/*
 * Fills a FeederAlertGroupItem from synthetic-node-test payloads in two encodings, a string-keyed
 * dictionary and a byte-keyed dictionary, and builds the HTML header row for a pivoted monitor
 * table. Both readers first clear the binary-read flag and store the test version. They then
 * assign each field from a deserializer, with a fallback value for most fields, and pick the width
 * of the alert subtype from the version. PostDeserialization clears the auto-adjust flag and then
 * runs AutoAdjust; neither reader here calls it. GetMonitorHeaderPivoted writes one row of column
 * titles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Collection;
using MivoRia.Common.Core.Compare;
using MivoRia.Common.Core.Encode;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Netwk;
using MivoRia.Common.Core.Ping;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Reflection;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Data.Command;
using MivoRia.Common.Data.Exception;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Back;
using MivoRia.Hawk.Common.BackEndDataObjects.Core;
using MivoRia.Hawk.Common.DataObjectsEF.Back;
using MivoRia.Hawk.Common.DataObjectsEF.Core;
using MivoRia.Hawk.Common.Interfaces.Back;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects;
using MivoRia.Hawk.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.Enums;
using MivoRia.Hawk.Common.Interfaces.HawkMaster;
using MivoRia.Hawk.Common.Interfaces.Tsdb;
using MivoRia.Hawk.Common.Interfaces.Web;
using MivoRia.Hawk.Common.Interfaces.Web.Site;
using MivoRia.Hawk.Common.Library;
using Microsoft.Data.SqlClient;
using Point = System.Drawing.Point;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IJsonReader, IJsonWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
	{
		/// <summary>
		/// Most entries are looked up by JsonKey constants, but the bit flags, change date, active
		/// state and the fallback id use the short literal keys "F", "C", "A" and "I". Where a call
		/// passes a second argument, that argument is the fallback for the field.
		/// </summary>
		public void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest)
		{
			var jsonDeserializer = new JsonDeserializer(reader);

			// Records that this instance came from the dictionary form rather than binary, and
			// keeps the test version on the instance alongside the data.
			_isReadFromBinary = false;
			_syntheticNodeTestVersion = versionTest;

			_alertGroupId = jsonDeserializer.GetInt(JsonKeyAlertGroupId, 0);
			_alertGroupItemBitFlags = jsonDeserializer.GetInt("F", 0);

			// The subtype width depends on the version: 58 or higher reads a ushort, 57 or lower
			// reads a single byte, both under the same key in this string form.
			if (versionTest > 57)
				_alertSubtypeId = jsonDeserializer.GetUShort(JsonKeyAlertSubtypeId, 0);
			else
				_alertSubtypeId = jsonDeserializer.GetByte(JsonKeyAlertSubtypeId, 0);

			_alertTriggerLevelId = jsonDeserializer.GetByte(JsonKeyAlertTriggerLevelId, 0);
			// The trigger type falls back to 1, while the neighbouring byte fields fall back to 0.
			_alertTriggerTypeId = jsonDeserializer.GetByte(JsonKeyAlertTriggerTypeId, 1);
			_alertTypeId = jsonDeserializer.GetByte(JsonKeyAlertTypeId, 0);
			_associatedObjectId = jsonDeserializer.GetInt(JsonKeyAssociatedObjectId, 0);
			_changeDate = jsonDeserializer.GetDateTime("C");
			_dataTypeId = jsonDeserializer.GetByte(JsonKeyDataTypeId, 0);
			_dataTypeModifier = jsonDeserializer.GetFloat(JsonKeyDataTypeModifier, 0);
			// DnsNameFilter, FilterTypeValue and TriggerRegexMatch are set through their
			// properties rather than their backing fields, so any logic in those setters runs
			// during the read.
			DnsNameFilter = jsonDeserializer.GetString(JsonKeyDnsNameFilter);
			_dnsRecordTypeId = jsonDeserializer.GetIntNullable(JsonKeyDnsRecordTypeId);
			_dnsRecordTypeBitFlags = jsonDeserializer.GetLong(JsonKeyDnsRecordTypeBitFlags, 0);
			_dnsTtl = jsonDeserializer.GetLongNullable(JsonKeyDnsTtl);
			_endpointNotificationTypeId = jsonDeserializer.GetByte(JsonKeyEndpointNotificationTypeId, 0);
			// The byte is cast straight to the enum, so any stored value from 0 to 255 is kept as
			// is, whether or not the enum names it.
			_filterType = (AvailableAlertGroupItemFilterType)jsonDeserializer.GetByte(JsonKeyFilterType, 0);
			FilterTypeValue = jsonDeserializer.GetString(JsonKeyFilterTypeValue);
			_historicalReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyHistoricalReportTimeIntervalCount, 0);
			// The id has two possible keys. If the primary key yields 0, the short key "I" is
			// tried: a payload holding only "I": 15 gives an id of 15, and a payload with neither
			// key gives 0.
			_id = jsonDeserializer.GetInt(JsonKeyId, 0);

			if (_id == 0)
				_id = jsonDeserializer.GetInt("I", 0);

			_isActive = jsonDeserializer.GetBool("A", false);
			// The list is assigned through the out parameter rather than a return value.
			jsonDeserializer.GetList<int>(JsonKeyListNotificationGroupIds, out _listNotificationGroupIds);
			_metricTypeId = jsonDeserializer.GetShortNullable(JsonKeyMetricTypeId);
			// This is the one numeric read in this method that passes no explicit fallback
			// argument.
			_monitorTypeBitFlags = jsonDeserializer.GetLong(JsonKeyMonitorTypeBitFlags);
			_nodeThresholdTypeId = jsonDeserializer.GetByte(JsonKeyNodeThresholdTypeId, 0);
			_notificationTypeId = jsonDeserializer.GetByte(JsonKeyNotificationTypeId, 0);
			_reminderFreqMinutesCritical = jsonDeserializer.GetShort(JsonKeyReminderFreqMinutesCritical, 0);
			_reminderFreqMinutesWarning = jsonDeserializer.GetShort(JsonKeyReminderFreqMinutesWarning, 0);
			_reportPriorityId = jsonDeserializer.GetByte(JsonKeyReportPriorityId, 0);
			_reportTypeId = jsonDeserializer.GetByteNullable(JsonKeyReportTypeId);
			_syntheticErrorTypeBitFlags = jsonDeserializer.GetIntNullable(JsonKeySyntheticErrorTypeBitFlags);
			_threshold = jsonDeserializer.GetLong(JsonKeyThreshold, 0);
			_thresholdPercentage = jsonDeserializer.GetFloat(JsonKeyThresholdPercentage, 0);
			_thresholdReportTimeIntervalCount = jsonDeserializer.GetShort(JsonKeyThresholdReportTimeIntervalCount, 0);
			_thresholdUsesOrOperator = jsonDeserializer.GetBool(JsonKeyThresholdUsesOrOperator, false);
			_triggerConsecutiveRuns = jsonDeserializer.GetIntNullable(JsonKeyTriggerConsecutiveRuns);
			_triggerOperatorTypeId = jsonDeserializer.GetByte(JsonKeyTriggerOperatorTypeId, 0);
			_triggerRangeEnd = jsonDeserializer.GetFloatNullable(JsonKeyTriggerRangeEnd);
			_triggerRangeStart = jsonDeserializer.GetFloatNullable(JsonKeyTriggerRangeStart);
			TriggerRegexMatch = jsonDeserializer.GetString(JsonKeyTriggerRegexMatch);
		}

		/// <summary>
		/// Same fields as the string-keyed reader, addressed by numeric keys. The keys are not in
		/// field order: the DNS bit flags use 43 between 14 and 15, and the subtype uses 4 or 46.
		/// This form has no fallback key for the id.
		/// </summary>
		public void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest)
		{
			var jsonByteDeserializer = new JsonByteDeserializer(reader);

			_isReadFromBinary = false;
			_syntheticNodeTestVersion = versionTest;

			_alertGroupId = jsonByteDeserializer.GetInt(1, 0);
			_alertGroupItemBitFlags = jsonByteDeserializer.GetInt(3, 0);

			// Unlike the string form, the two subtype widths live under separate keys. A
			// version-58 payload reads key 46 as a ushort, and a version-57 payload reads key 4 as
			// a byte.
			if (versionTest > 57)
				_alertSubtypeId = jsonByteDeserializer.GetUShort(46, 0);
			else
				_alertSubtypeId = jsonByteDeserializer.GetByte(4, 0);

			_alertTriggerLevelId = jsonByteDeserializer.GetByte(5, 0);
			_alertTriggerTypeId = jsonByteDeserializer.GetByte(6, 1);
			_alertTypeId = jsonByteDeserializer.GetByte(7, 0);
			_associatedObjectId = jsonByteDeserializer.GetInt(8, 0);
			_changeDate = jsonByteDeserializer.GetDateTime(9);
			_dataTypeId = jsonByteDeserializer.GetByte(10, 0);
			_dataTypeModifier = jsonByteDeserializer.GetFloat(11, 0);
			DnsNameFilter = jsonByteDeserializer.GetString(13);
			_dnsRecordTypeId = jsonByteDeserializer.GetIntNullable(14);
			_dnsRecordTypeBitFlags = jsonByteDeserializer.GetLong(43, 0);
			_dnsTtl = jsonByteDeserializer.GetLongNullable(15);
			_endpointNotificationTypeId = jsonByteDeserializer.GetByte(16, 0);
			_filterType = (AvailableAlertGroupItemFilterType)jsonByteDeserializer.GetByte(17, 0);
			FilterTypeValue = jsonByteDeserializer.GetString(18);
			_historicalReportTimeIntervalCount = jsonByteDeserializer.GetShort(19, 0);
			// There is only one id key here, so a missing key 20 leaves the id at 0.
			_id = jsonByteDeserializer.GetInt(20, 0);
			_isActive = jsonByteDeserializer.GetBool(21, false);
			jsonByteDeserializer.GetList<int>(23, out _listNotificationGroupIds);
			_metricTypeId = jsonByteDeserializer.GetShortNullable(24);
			// The explicit 0 fallback here matches the string form's bare GetLong call only if
			// that overload also falls back to 0.
			_monitorTypeBitFlags = jsonByteDeserializer.GetLong(25, 0);
			_nodeThresholdTypeId = jsonByteDeserializer.GetByte(26, 0);
			_notificationTypeId = jsonByteDeserializer.GetByte(27, 0);
			_reminderFreqMinutesCritical = jsonByteDeserializer.GetShort(28, 0);
			_reminderFreqMinutesWarning = jsonByteDeserializer.GetShort(29, 0);
			_reportPriorityId = jsonByteDeserializer.GetByte(30, 0);
			_reportTypeId = jsonByteDeserializer.GetByteNullable(31);
			_syntheticErrorTypeBitFlags = jsonByteDeserializer.GetIntNullable(33);
			_threshold = jsonByteDeserializer.GetLong(34, 0);
			_thresholdPercentage = jsonByteDeserializer.GetFloat(35, 0);
			_thresholdReportTimeIntervalCount = jsonByteDeserializer.GetShort(36, 0);
			_thresholdUsesOrOperator = jsonByteDeserializer.GetBool(37, false);
			_triggerConsecutiveRuns = jsonByteDeserializer.GetIntNullable(38);
			_triggerOperatorTypeId = jsonByteDeserializer.GetByte(39, 0);
			_triggerRangeEnd = jsonByteDeserializer.GetFloatNullable(40);
			_triggerRangeStart = jsonByteDeserializer.GetFloatNullable(41);
			TriggerRegexMatch = jsonByteDeserializer.GetString(42);
		}

		/// <summary>
		/// Sets _hasAutoAdjusted to false before calling AutoAdjust, so the adjust step always
		/// starts from a cleared flag, whatever an earlier call left behind.
		/// </summary>
		private void PostDeserialization()
		{
			_hasAutoAdjusted = false;
			AutoAdjust();
		}

		/// <summary>
		/// Returns a table opened with one header row of 37 cells; the format argument does not
		/// change the output.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			var html = new HtmlWriter();

			// The chain order fixes the column order. Any content row meant for this table has to
			// write its cells in the same sequence, or values land under the wrong titles. The
			// first title is the text of JsonKeyId, and the <br/> tags wrap long titles onto
			// several lines.
			html.Table().Tr()
				.Th(JsonKeyId)
				.Th("Alert-Group-ID")
				.Th("Alert<br/>Type")
				.Th("Alert<br/>Sub-Type")
				.Th("Name")
				.Th("Dimension<br/>Type")
				.Th("Metric<br/>Type")
				.Th("Data<br/>Type")
				.Th("Derivative<br/>Type")
				.Th("Schedule-ID")
				.Th("Alert-Trigger<br/>Type")
				.Th("Node-Threshold<br/>Type")
				.Th("Alert-Trigger<br/>Level")
				.Th("Monitor-Type<br/>Bit-Flags")
				.Th("Associated<br/>Object-ID")
				.Th("Notification<br/>Type")
				.Th("Endpoint<br/>Notification-Type")
				.Th("Threshold<br/>Details")
				.Th("Threshold<br/>Report-Time-Interval<br/>Count")
				.Th("Historical<br/>Report-Time-Interval<br/>Count")
				.Th("Threshold<br/>Warning<br/>Report-Time-Interval<br/>Count")
				.Th("Historical<br/>Warning<br/>Report-Time-Interval<br/>Count")
				.Th("Interval-Type")
				.Th("Trigger<br/>Details")
				.Th("Synthetic-Error-Type<br/>Bit-Flags")
				.Th("Reminder-Freq<br/>Details")
				.Th("Change-Date (UTC)")
				.Th("Notification<br/>Group-Ids")
				.Th("Alert-Group-Item<br/>Bit-Flags")
				.Th("Step-Filter<br/>Details")
				.Th("DNS<br/>Details")
				.Th("Filters")
				.Th("Instructions")
				.Th("Report-Type")
				.Th("Endpoint-Ids")
				.Th("Insight<br/>Details")
				.Th("Tracing-Alerts<br/>Details")
				.TrEnd();

			// The returned string ends after the header row.
			return html.ToString();
		}
	}
}
