/*
 * Fills an alert group item from keyed JSON values for synthetic node tests, and supplies a
 * post-read step and an HTML header row for pivoted monitor output. The two read overloads set the
 * same fields in the same order. One takes a dictionary keyed by strings and the other a
 * dictionary keyed by bytes, and each wraps it in its matching deserializer before assigning the
 * values straight into the item's backing fields or properties. Both record the test version they
 * were given and use it to decide how wide the alert subtype value is. PostDeserialization clears
 * the auto-adjust flag and then calls AutoAdjust, and GetMonitorHeaderPivoted builds a table whose
 * header captions describe the item's columns.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// <para>Represents an alert group item. Alert group item defines when and 
    /// how to trigger an alert. Alert group item is child object of an alert 
    /// group.</para>
    /// </summary>
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable,
        IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>,
        IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey,
        IMonitorHeaderContentFooterPivoted, IName, IRandomize
    {
        #region Read: Synthetic Mono

        /// <summary>
        /// Reads every field by its JSON key name, mostly through the JsonKey constants, with a few
        /// short literal keys such as "F", "C" and "A". Nothing is returned: the item itself is
        /// overwritten field by field.
        /// </summary>
        public void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest)
        {
            var deserializer = new JsonDeserializer(reader);

            // The flag is set to false even though values come from a dictionary, marking the item
            // as read from JSON rather than from binary. The version is stored so later code on
            // this item can see which test version produced it.
            _isReadFromBinary = false;
            _syntheticNodeTestVersion = versionTest;

            _alertGroupId = deserializer.GetInt(JsonKeyAlertGroupId);
            _alertGroupItemBitFlags = deserializer.GetInt("F");
            // The subtype width depends on the version. For example, versionTest 58 reads an
            // unsigned short, while 57 or lower reads a single byte. Keep this branch in step with
            // the byte-keyed overload, which makes the same split.
            if (versionTest > 57)
            {
                _alertSubtypeId = deserializer.GetUShort(JsonKeyAlertSubtypeId);
            }
            else
            {
                _alertSubtypeId = deserializer.GetByte(JsonKeyAlertSubtypeId);
            }
            _alertTriggerLevelId = deserializer.GetByte(JsonKeyAlertTriggerLevelId);
            // Unlike the other byte reads, the trigger type read passes 1 as an extra argument.
            _alertTriggerTypeId = deserializer.GetByte(JsonKeyAlertTriggerTypeId, 1);

            _alertTypeId = deserializer.GetByte(JsonKeyAlertTypeId);
            _associatedObjectId = deserializer.GetInt(JsonKeyAssociatedObjectId);
            _changeDate = deserializer.GetDateTime("C");
            _dataTypeId = deserializer.GetByte(JsonKeyDataTypeId);
            _dataTypeModifier = deserializer.GetFloat(JsonKeyDataTypeModifier);
            DnsNameFilter = deserializer.GetString(JsonKeyDnsNameFilter);
            _dnsRecordTypeId = deserializer.GetIntNullable(JsonKeyDnsRecordTypeId);
            _dnsRecordTypeBitFlags = deserializer.GetLong(JsonKeyDnsRecordTypeBitFlags);
            _dnsTtl = deserializer.GetLongNullable(JsonKeyDnsTtl);
            _endpointNotificationTypeId = deserializer.GetByte(JsonKeyEndpointNotificationTypeId);
            // The byte is cast directly to the enum. C# allows any byte value here, including ones
            // that match no named member.
            _filterType = (AvailableAlertGroupItemFilterType)deserializer.GetByte(JsonKeyFilterType);
            FilterTypeValue = deserializer.GetString(JsonKeyFilterTypeValue);
            _historicalReportTimeIntervalCount = deserializer.GetShort(JsonKeyHistoricalReportTimeIntervalCount);
            _id = deserializer.GetInt(JsonKeyId);
            // When the primary id key yields 0, the id is read again from the short key "I". For
            // example, a dictionary carrying only "I" with 42 ends with _id 42, while a nonzero
            // value under the primary key is kept as is.
            if (_id == 0)
            {
                _id = deserializer.GetInt("I");
            }
            _isActive = deserializer.GetBool("A");
            // The list is written through the out parameter directly into the field, so the
            // previous list reference on this item is replaced.
            deserializer.GetList(JsonKeyListNotificationGroupIds, out _listNotificationGroupIds, null);
            _metricTypeId = deserializer.GetShortNullable(JsonKeyMetricTypeId);
            _monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags);
            _nodeThresholdTypeId = deserializer.GetByte(JsonKeyNodeThresholdTypeId);
            _notificationTypeId = deserializer.GetByte(JsonKeyNotificationTypeId);
            _reminderFreqMinutesCritical = deserializer.GetShort(JsonKeyReminderFreqMinutesCritical);
            _reminderFreqMinutesWarning = deserializer.GetShort(JsonKeyReminderFreqMinutesWarning);
            _reportPriorityId = deserializer.GetByte(JsonKeyReportPriorityId);
            _reportTypeId = deserializer.GetByteNullable(JsonKeyReportTypeId);
            _syntheticErrorTypeBitFlags = deserializer.GetIntNullable(JsonKeySyntheticErrorTypeBitFlags);
            _threshold = deserializer.GetLong(JsonKeyThreshold);
            _thresholdPercentage = deserializer.GetFloat(JsonKeyThresholdPercentage);
            _thresholdReportTimeIntervalCount = deserializer.GetShort(JsonKeyThresholdReportTimeIntervalCount);
            _thresholdUsesOrOperator = deserializer.GetBool(JsonKeyThresholdUsesOrOperator);
            _triggerConsecutiveRuns = deserializer.GetIntNullable(JsonKeyTriggerConsecutiveRuns);
            _triggerOperatorTypeId = deserializer.GetByte(JsonKeyTriggerOperatorTypeId);
            _triggerRangeEnd = deserializer.GetFloatNullable(JsonKeyTriggerRangeEnd);
            _triggerRangeStart = deserializer.GetFloatNullable(JsonKeyTriggerRangeStart);
            TriggerRegexMatch = deserializer.GetString(JsonKeyTriggerRegexMatch);
        }

        /// <summary>
        /// Byte-keyed mirror of the string-keyed overload. Each field is looked up by one byte key,
        /// some written as literals and some as JsonSizeV constants cast to byte. The fields are
        /// assigned in the same order as in the string-keyed read, so a change to one overload
        /// usually needs the same change in the other.
        /// </summary>
        public void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest)
        {
            var deserializer = new JsonByteDeserializer(reader);

            // As in the string-keyed overload, the binary flag is cleared and the test version is
            // recorded before any field is read.
            _isReadFromBinary = false;
            _syntheticNodeTestVersion = versionTest;

            _alertGroupId = deserializer.GetInt(1);
            _alertGroupItemBitFlags = deserializer.GetInt(3);
            // Same version split as the string-keyed read: above 57 the subtype is read as an
            // unsigned short under its own key, otherwise as a byte under key 4.
            if (versionTest > 57)
            {
                _alertSubtypeId = deserializer.GetUShort((byte)JsonSizeV24);
            }
            else
            {
                _alertSubtypeId = deserializer.GetByte(4);
            }
            _alertTriggerLevelId = deserializer.GetByte(5);
            _alertTriggerTypeId = deserializer.GetByte(6, 1);

            _alertTypeId = deserializer.GetByte(7);
            _associatedObjectId = deserializer.GetInt(8);
            _changeDate = deserializer.GetDateTime(9);
            _dataTypeId = deserializer.GetByte(10);
            _dataTypeModifier = deserializer.GetFloat(11);
            DnsNameFilter = deserializer.GetString(13);
            _dnsRecordTypeId = deserializer.GetIntNullable(14);
            _dnsRecordTypeBitFlags = deserializer.GetLong((byte)43);
            _dnsTtl = deserializer.GetLongNullable((byte)15);
            _endpointNotificationTypeId = deserializer.GetByte(16);
            _filterType = (AvailableAlertGroupItemFilterType)deserializer.GetByte(17);
            FilterTypeValue = deserializer.GetString(18);
            _historicalReportTimeIntervalCount = deserializer.GetShort(19);
            // The id is taken from key 20 alone. This overload has no second key to retry when the
            // value is 0.
            _id = deserializer.GetInt(20);
            _isActive = deserializer.GetBool((byte)JsonSizeV1);
            deserializer.GetList((byte)JsonSizeV2, out _listNotificationGroupIds, null);
            _metricTypeId = deserializer.GetShortNullable((byte)24);
            _monitorTypeBitFlags = deserializer.GetLong((byte)JsonSizeV3);
            _nodeThresholdTypeId = deserializer.GetByte(26);
            _notificationTypeId = deserializer.GetByte((byte)JsonSizeV6);
            _reminderFreqMinutesCritical = deserializer.GetShort((byte)JsonSizeV7);
            _reminderFreqMinutesWarning = deserializer.GetShort((byte)JsonSizeV8);
            _reportPriorityId = deserializer.GetByte(30);
            _reportTypeId = deserializer.GetByteNullable(31);
            _syntheticErrorTypeBitFlags = deserializer.GetIntNullable(33);
            _threshold = deserializer.GetLong((byte)JsonSizeV12);
            _thresholdPercentage = deserializer.GetFloat(35);
            _thresholdReportTimeIntervalCount = deserializer.GetShort((byte)JsonSizeV15);
            _thresholdUsesOrOperator = deserializer.GetBool((byte)JsonSizeV16);
            _triggerConsecutiveRuns = deserializer.GetIntNullable((byte)JsonSizeV19);
            _triggerOperatorTypeId = deserializer.GetByte((byte)JsonSizeV20);
            _triggerRangeEnd = deserializer.GetFloatNullable((byte)JsonSizeV22);
            _triggerRangeStart = deserializer.GetFloatNullable(41);
            TriggerRegexMatch = deserializer.GetString(42);
        }

        #endregion Read: Synthetic Mono

        #region Methods

        /// <summary>
        /// Runs the auto-adjust step again after fields have been replaced by a read.
        /// </summary>
        private void PostDeserialization()
        {
            // The flag is cleared before AutoAdjust is called, so the newly read values are
            // treated as not yet adjusted.
            _hasAutoAdjusted = false;
            AutoAdjust();
        }

        /// <summary>
        /// Returns HTML text for the header of a pivoted monitor view of alert group items.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Builds one table row of header cells through the fluent HtmlWriter chain. The first
            // caption is the value of JsonKeyId, and the rest are literal captions in which <br/>
            // splits the text onto several lines. The cells appear in the order of the calls, so
            // adding or moving a caption changes the column layout that any matching content rows
            // must follow.
            writer.Table()
                .Tr().Th(JsonKeyId).Th("Alert-Group-ID")
                .Th("Alert<br/>Type").Th("Alert<br/>Sub-Type").Th("Name").Th("Dimension<br/>Type").Th("Metric<br/>Type")
                .Th("Data<br/>Type").Th("Derivative<br/>Type").Th("Schedule-ID")
                .Th("Alert-Trigger<br/>Type")
                .Th("Node-Threshold<br/>Type").Th("Alert-Trigger<br/>Level").Th("Monitor-Type<br/>Bit-Flags")
                .Th("Associated<br/>Object-ID")
                .Th("Notification<br/>Type").Th("Endpoint<br/>Notification-Type").Th("Threshold<br/>Details")
                .Th("Threshold<br/>Report-Time-Interval<br/>Count").Th("Historical<br/>Report-Time-Interval<br/>Count")
                .Th("Threshold<br/>Warning<br/>Report-Time-Interval<br/>Count").Th("Historical<br/>Warning<br/>Report-Time-Interval<br/>Count")
                .Th("Interval-Type").Th("Trigger<br/>Details").Th("Synthetic-Error-Type<br/>Bit-Flags").Th("Reminder-Freq<br/>Details").Th("Change-Date (UTC)").Th("Notification<br/>Group-Ids")
                .Th("Alert-Group-Item<br/>Bit-Flags").Th("Step-Filter<br/>Details")
                .Th("DNS<br/>Details").Th("Filters")
                .Th("Instructions").Th("Report-Type").Th("Endpoint-Ids").Th("Insight<br/>Details").Th("Tracing-Alerts<br/>Details")
                .TrEnd();

            // The result is whatever markup the writer has gathered from the chain above.
            return writer.ToString();
        }
        #endregion Methods
    }
}
