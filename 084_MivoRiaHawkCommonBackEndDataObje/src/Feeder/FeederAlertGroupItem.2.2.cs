/*
 * Serializes an alert group item to and from a positional JSON array whose layout grows with the
 * item's Version. It also writes the item as keyed entries for synthetic node tests, under either
 * string keys or byte keys. Write appends fields in a fixed order and nests each later block under
 * a version check. Read walks the same order with one running index, so the two methods must keep
 * identical order and identical version gates. Read first works out the version from the array
 * length, then fills the fields, calls ClearLight, PrepareMatch (versions above 5) and finally
 * PostDeserialization.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Validation;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.DataObjects.Availability;
using MivoRia.Hawk.Common.BackEndDataObjects.Availability;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem
        : BaseVersionedData,
            ICloneable,
            IComparable<FeederAlertGroupItem>,
            IDataValidator,
            IEquatable<FeederAlertGroupItem>,
            IIsActive,
            IJsonReaderWriter,
            IFeederSyntheticNodeTestDictionaryReaderWriter
            , IFeederSyntheticNodeTestByteDictionaryReaderWriter
            , IKey
            , IMonitorHeaderContentFooterPivoted
            , IMonitorHeaderPivoted
            , IMonitorHeader
            , IMonitorContentPivoted
            , IMonitorContent
            , IMonitorFooter
            , IName
            , IRandomize
    {
        /// <summary>
        /// Builds the array strictly by position, so Read can only find a field by counting
        /// elements. A new field must go at the very end, inside a new version check, and needs a
        /// matching read at the same place in Read, or every later element is read into the wrong
        /// field.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // JsonSize is only the starting capacity of the list; it grows if a version writes
            // more elements than that.
            List<JsonObject> listObject = new List<JsonObject>(JsonSize);
            // Version is read once into a local so every gate below compares the same value while
            // the array is built.
            byte version = Version;
            // The leading version element is written only for versions above 1. A version 1 array
            // starts directly with the id, and Read tells the two forms apart by array length
            // alone.
            if (version > 1)
                listObject.Add(new JsonObject(Version));
            listObject.Add(new JsonObject(_id));                            //0
            listObject.Add(new JsonObject(_alertGroupId));                  //1
            listObject.Add(new JsonObject(_alertTypeId));                   //2
            listObject.Add(new JsonObject(_alertSubtypeId));                //3
            listObject.Add(new JsonObject(_alertTriggerTypeId));            //4
            // Version 2 inserts the node threshold type between the trigger type and the trigger
            // level, so every later element sits one position further on than in the version 1
            // layout.
            if (version > 1)
                listObject.Add(new JsonObject(_nodeThresholdTypeId));  //JSON5V2
            listObject.Add(new JsonObject(_alertTriggerLevelId));          //JSON6V1
            listObject.Add(new JsonObject(_monitorTypeBitFlags));          //7
            listObject.Add(new JsonObject(_notificationTypeId));           //8
            listObject.Add(new JsonObject(_threshold));                    //9
            listObject.Add(new JsonObject(_thresholdPercentage));          //10
            listObject.Add(new JsonObject(_thresholdUsesOrOperator));      //11
            listObject.Add(new JsonObject(_reportPriorityId));             //12
            listObject.Add(new JsonObject(_thresholdReportTimeIntervalCount)); //13
            listObject.Add(new JsonObject(_historicalReportTimeIntervalCount));  //14
            listObject.Add(new JsonObject(_triggerOperatorTypeId));          //15
            // A missing range bound is written as 0 here. From version 3 on, the presence flags
            // written further down let Read turn it back into null. Example: start null and end 5
            // gives 0 and 5 here, then false and true as the two flags.
            listObject.Add(new JsonObject(_triggerRangeStart ?? 0));        //16
            listObject.Add(new JsonObject(_triggerRangeEnd ?? 0));          //17
            listObject.Add(new JsonObject(_triggerRegexMatch));        //18
            listObject.Add(new JsonObject(_reminderFreqMinutesWarning));//19
            listObject.Add(new JsonObject(_reminderFreqMinutesCritical));//20
            // The notification group ids always take exactly one slot: a nested array when there
            // are ids, otherwise an empty JsonObject. Either way the positions of all later
            // elements stay fixed.
            byte countNGI = CountNotificationGroupIds;
            if (0 < countNGI)
            {
                List<JsonObject> listNGI = new List<JsonObject>(countNGI);
                // The loop counter is a byte to match the byte count returned by
                // CountNotificationGroupIds.
                for (byte i = 0; i < countNGI; ++i)
                {
                    listNGI.Add(new JsonObject(_listNotificationGroupIds[i]));
                }
                listObject.Add(new JsonObject(listNGI));
            }//21
            else
            {
                listObject.Add(new JsonObject());
            }
            if (version > 2)
            {
                // These two flags pair with the 0 written for a null range bound above; true means
                // the bound had a value.
                listObject.Add(new JsonObject(_triggerRangeStart.HasValue));          //22
                listObject.Add(new JsonObject(_triggerRangeEnd.HasValue));          //23
                if (version > 3)
                {
                    listObject.Add(new JsonObject(_associatedObjectId));   //24
                    // The gates skip some version numbers, and each block is written for every
                    // version above its threshold. Versions 4 and 5 therefore share one layout, as
                    // do 10 and 11, 12 to 14, 16 to 18, 24 to 26, and 29 and 30.
                    if (version > 5)
                    {
                        listObject.Add(new JsonObject(_alertGroupItemBitFlags));   //25
                        if (version > 6)
                        {
                            listObject.Add(new JsonObject(_dataTypeId)); //26
                            if (version > 7)
                            {
                                // The modifier is written through DataTypeModifierByte, while Read
                                // stores the value straight into _dataTypeModifier.
                                listObject.Add(new JsonObject(DataTypeModifierByte)); //27
                                if (version > 8)
                                {
                                    listObject.Add(new JsonObject(_derivativeTypeId)); //28
                                    if (version > 9)
                                    {
                                        // The filter type enum is narrowed to a byte on write and
                                        // cast back to the enum from the integer on read.
                                        listObject.Add(new JsonObject((byte)_filterType)); //29
                                        listObject.Add(new JsonObject(_filterTypeValue)); //30
                                        if (version > 11)
                                        {
                                            // From version 12 on, nullable values are written as
                                            // JSON null when empty. They still take their slot, so
                                            // later positions do not move.
                                            listObject.Add(_syntheticErrorTypeBitFlags.HasValue ? new JsonObject(_syntheticErrorTypeBitFlags.Value) : JsonObject.Null); //31
                                            listObject.Add(_triggerConsecutiveRuns.HasValue ? new JsonObject(_triggerConsecutiveRuns.Value) : JsonObject.Null); //32
                                           
                                            if (version > 14)
                                            {
                                                listObject.Add(_dnsRecordTypeId.HasValue ? new JsonObject(_dnsRecordTypeId.Value) : JsonObject.Null); //33
                                                listObject.Add(_dnsTtl.HasValue ? new JsonObject(_dnsTtl.Value) : JsonObject.Null); //34
                                                if (version > 15)
                                                {
                                                    // Both a null and an empty DNS name filter become
                                                    // JSON null. Read only assigns the filter when the
                                                    // slot is a string.
                                                    listObject.Add(!String.IsNullOrEmpty(_dnsNameFilter)
                                                        ? new JsonObject(_dnsNameFilter)
                                                        : JsonObject.Null); //35
                                                    if (version > 18)
                                                    {
                                                        // The endpoint notification type is always written
                                                        // as a plain value, with no null form, for every
                                                        // version above 18.
                                                        listObject.Add(new JsonObject(_endpointNotificationTypeId));
                                                        if (version > 19)
                                                        {
                                                            // Null or empty alert instructions are written as
                                                            // JSON null, in the same way as the DNS name filter
                                                            // above.
                                                            listObject.Add(!String.IsNullOrEmpty(_alertInstructions)
                                                                ? new JsonObject(_alertInstructions)
                                                                : JsonObject.Null);
                                                            if (version > 20)
                                                            {
                                                                // A missing report type is written as JSON null, and
                                                                // Read assigns _reportTypeId only when it finds an
                                                                // integer.
                                                                listObject.Add(_reportTypeId.HasValue
                                                                    ? new JsonObject(_reportTypeId.Value)
                                                                    : JsonObject.Null);
                                                                if (version > 21)
                                                                {
                                                                    listObject.Add(new JsonObject(_nameValue));
                                                                    listObject.Add(new JsonObject(_dimensionTypeId));
                                                                    listObject.Add(new JsonObject(_insightIndicatorKey));
                                                                    listObject.Add(new JsonObject(_insightTracepointId));
                                                                    listObject.Add(new JsonObject(_insightTracepointKey));
                                                                    // A null unique-user threshold is written as 0, and
                                                                    // Read turns 0 back into null. A stored 0 therefore
                                                                    // reads back as no threshold at all.
                                                                    listObject.Add(new JsonObject(_thresholdUniqueUsers ?? 0));
                                                                    if (version > 22)
                                                                    {
                                                                        // From version 23 these two values are written
                                                                        // through their properties rather than backing
                                                                        // fields, and Read assigns them through the same
                                                                        // properties.
                                                                        listObject.Add(new JsonObject(DisplayTestTypeBitFlags));
                                                                        listObject.Add(new JsonObject(ThresholdNodeToNodeCorrelation));
                                                                        if (version > 23)
                                                                        {
                                                                            listObject.Add(new JsonObject(_dnsRecordTypeBitFlags));
                                                                            if (version > 26) 
                                                                            {
                                                                                // Versions 27 to 30 each add one value read back in
                                                                                // the same order; the warning counts and interval
                                                                                // type arrive only above version 30.
                                                                                listObject.Add(new JsonObject(ThresholdCritical));
                                                                                if (version > 27)
                                                                                {
                                                                                    listObject.Add(new JsonObject(ThresholdSeverity));
                                                                                    if (version > 28)
                                                                                    {
                                                                                        listObject.Add(new JsonObject(AnalyticsMetricTypeId));
                                                                                        if (version > 30)
                                                                                        {
                                                                                            listObject.Add(new JsonObject(ThresholdWarningReportTimeIntervalCount));
                                                                                            listObject.Add(new JsonObject(HistoricalWarningReportTimeIntervalCount));
                                                                                            listObject.Add(new JsonObject(IntervalTypeId));
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The finished list becomes one array JsonObject, handed back through the out
            // parameter.
            writer = new JsonObject(listObject);
        }
        /// <summary>
        /// Reads the array with a running index that must advance exactly as Write appended
        /// elements, and every gate here mirrors one in Write. Fields the stored version does not
        /// carry are not assigned here, apart from the two reset at the start.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // These two are reset on every JSON read, whatever the version, before any element is
            // looked at.
            _isReadFromBinary = false;
            _syntheticNodeTestVersion = null;
            // The array is first checked against the version 1 size, then against JsonSize once it
            // is known to carry a leading version element.
            reader.ValidateArray(JsonSizeV1);
            var array = reader.ArrayObject;
            int index = 0;
            // Length decides the layout. Fewer than JsonSizeV2 elements means the version 1 form
            // with no version element: index stays at 0 and the id is element 0. Otherwise element
            // 0 is the version and index moves on to 1.
            if (array.Count < JsonSizeV2)
            {
                Version = 1;
            }
            else
            {
                // The version element is narrowed to a byte, the same type Write takes it from.
                Version = (byte)array[index++].IntegerObject;
                reader.ValidateArray(JsonSize);
            }
            var version = Version;
            // From here on each line reads one element and moves the index by one. The casts
            // narrow the stored integer to each field's own type.
            _id = (int)array[index++].IntegerObject; //2v1
            _alertGroupId = (int)array[index++].IntegerObject; //2v1
            _alertTypeId = (byte)array[index++].IntegerObject; //2v1
            _alertSubtypeId = (ushort)array[index++].IntegerObject; //2v1
            _alertTriggerTypeId = (byte)array[index++].IntegerObject; //5v1
            // Mirrors the version 2 insertion in Write. Without it, every later field would be
            // read one position early.
            if (version > 1)
                _nodeThresholdTypeId = (byte)array[index++].IntegerObject; //JSON5V2
            _alertTriggerLevelId = (byte)array[index++].IntegerObject; //JSON5V1
            _monitorTypeBitFlags = array[index++].IntegerObject; //6V1
            _notificationTypeId = (byte)array[index++].IntegerObject; //7V1
            _threshold = array[index++].IntegerObject; //8V1
            _thresholdPercentage = (float)array[index++].FloatObject; //9V1
            _thresholdUsesOrOperator = array[index++].BooleanObject; //10V1
            _reportPriorityId = (byte)array[index++].IntegerObject; //11V1
            _thresholdReportTimeIntervalCount = (short)array[index++].IntegerObject; //12V1
            _historicalReportTimeIntervalCount = (short)array[index++].IntegerObject; //13V1
            _triggerOperatorTypeId = (byte)array[index++].IntegerObject; //14V1
            // Range bounds are read as floats first; from version 3 the presence flags further on
            // may set them back to null. Versions 1 and 2 have no flags, so a 0 that was written
            // for a null bound is read back as 0.
            _triggerRangeStart = (float)array[index++].FloatObject; //15V1
            _triggerRangeEnd = (float)array[index++].FloatObject; //16V1
            // The regex match text is stored through UpdateTriggerRegexMatch with false, not
            // assigned to the field directly.
            UpdateTriggerRegexMatch(array[index++].StringObject, false); //17V1
            _reminderFreqMinutesWarning = (short)array[index++].IntegerObject; //18V1
            _reminderFreqMinutesCritical = (short)array[index++].IntegerObject; //19V1
            // Existing ids are cleared even when the slot holds no array, so ids from an earlier
            // read are dropped. The list is only created when the nested array is non-empty.
            _listNotificationGroupIds?.Clear();
            JsonObject jsonObject = array[index++];
            if (jsonObject.IsArray)
            {
                IList<JsonObject> secondArray = jsonObject.ArrayObject;
                int count3 = secondArray.Count;
                if (0 < count3)
                {
                    if (_listNotificationGroupIds == null)
                        _listNotificationGroupIds = new List<int>(count3);
                    // Each nested element is read as an integer id, in the order Write stored
                    // them.
                    for (byte i = 0; i < count3; ++i)
                    {
                        _listNotificationGroupIds.Add((int)secondArray[i].IntegerObject);
                    }
                }
            }
            // ClearLight runs for every version, after all version 1 fields and before any
            // versioned block is read.
            ClearLight();//20V1
            if (version > 2)
            {
                // Example: a stored start of 0 with a false flag becomes null, while a true flag
                // keeps the 0 that was read above.
                if (!array[index++].BooleanObject) _triggerRangeStart = null;//22v2
                if (!array[index++].BooleanObject) _triggerRangeEnd = null;//23v2
                if (version > 3)
                {
                    _associatedObjectId = (int)array[index++].IntegerObject; //24v3
                    if (version > 5)
                    {
                        _alertGroupItemBitFlags = (int)array[index++].IntegerObject; //25v5
                        // PrepareMatch runs as soon as the bit flags are in place and before any
                        // later field is read; only versions above 5 reach it.
                        PrepareMatch();
                        if (version > 6)
                        {
                            _dataTypeId = (byte)array[index++].IntegerObject; //26v6
                            if (version > 7)
                            {
                                _dataTypeModifier = (byte)array[index++].IntegerObject; //27v7
                                if (version > 8)
                                {
                                    _derivativeTypeId = (byte)array[index++].IntegerObject; //28v8
                                    if (version > 9)
                                    {
                                        // The integer is cast straight to the filter type enum,
                                        // with no range check in this method.
                                        _filterType = (AvailableAlertGroupItemFilterType)array[index++].IntegerObject;//29v9
                                        // The filter value and several later strings are assigned
                                        // through properties rather than backing fields.
                                        FilterTypeValue = array[index++].StringObject;//30v9
                                        if (version > 11)
                                        {
                                            jsonObject = array[index++];
                                            // Only an integer is stored in these nullable fields.
                                            // A JSON null in the slot leaves the field as it was
                                            // before this read, although the index still moves
                                            // past it.
                                            if (jsonObject.IsInteger) _syntheticErrorTypeBitFlags = (int)jsonObject.IntegerObject;//31v11
                                            jsonObject = array[index++];
                                            if (jsonObject.IsInteger) _triggerConsecutiveRuns = (int)jsonObject.IntegerObject;//32v11
                                            if (version > 14)
                                            {
                                                jsonObject = array[index++];
                                                if (jsonObject.IsInteger) _dnsRecordTypeId = (int)jsonObject.IntegerObject;//33v15
                                                jsonObject = array[index++];
                                                // The TTL takes the integer value as read, without
                                                // the narrowing cast used for the record type just
                                                // above.
                                                if (jsonObject.IsInteger) _dnsTtl = jsonObject.IntegerObject;//34v15
                                                if (version > 15)
                                                {
                                                    jsonObject = array[index++];
                                                    // The DNS name filter is assigned only when the slot
                                                    // holds a string, matching the JSON null Write emits
                                                    // for null or empty text.
                                                    if (jsonObject.IsString) DnsNameFilter = jsonObject.StringObject;//35v16
                                                    if (version > 18)
                                                    {
                                                        // The endpoint notification type always has a value
                                                        // in the array, so it is read without any null
                                                        // check.
                                                        _endpointNotificationTypeId = (byte)array[index++].IntegerObject;
                                                        if (version > 19)
                                                        {
                                                            jsonObject = array[index++];
                                                            if (jsonObject.IsString) AlertInstructionsInfo = jsonObject.StringObject;
                                                            if (version > 20)
                                                            {
                                                                jsonObject = array[index++];
                                                                // The report type is set only from an integer; a
                                                                // JSON null leaves _reportTypeId unchanged.
                                                                if (jsonObject.IsInteger) _reportTypeId = (byte)jsonObject.IntegerObject;
                                                                if (version > 21)
                                                                {
                                                                    // Name, indicator key and tracepoint key go through
                                                                    // their property setters; the tracepoint id between
                                                                    // them becomes null on a non-integer.
                                                                    NameValue = array[index++].StringObject;
                                                                    _dimensionTypeId = (ushort)array[index++].IntegerObject;
                                                                    InsightIndicatorKey = array[index++].StringObject;
                                                                    jsonObject = array[index++];
                                                                    // Unlike the version 12 to 16 nullable fields, a
                                                                    // non-integer here explicitly sets the field to
                                                                    // null.
                                                                    _insightTracepointId = jsonObject.IsInteger ? (int)jsonObject.IntegerObject : (int?)null;
                                                                    InsightTracepointKey = array[index++].StringObject;
                                                                    _thresholdUniqueUsers = array[index++].IntegerObject;
                                                                    // Example: Write stored a null threshold as 0, so 0
                                                                    // becomes null here, while 250 stays 250.
                                                                    if (0 == _thresholdUniqueUsers) _thresholdUniqueUsers = null;

                                                                    if (version > 22)
                                                                    {
                                                                        DisplayTestTypeBitFlags = array[index++].IntegerObject;
                                                                        ThresholdNodeToNodeCorrelation = (int)array[index++].IntegerObject;
                                                                        if (version > 23)
                                                                        {
                                                                            _dnsRecordTypeBitFlags = array[index++].IntegerObject;
                                                                            if (version > 26)
                                                                            {
                                                                                ThresholdCritical = array[index++].IntegerObject;
                                                                                if (version > 27)
                                                                                {
                                                                                    // Convert.ToByte throws an OverflowException when
                                                                                    // the stored value lies outside 0 to 255.
                                                                                    ThresholdSeverity = Convert.ToByte(array[index++].IntegerObject);
                                                                                    if (version > 28)
                                                                                    {
                                                                                        jsonObject = array[index++];
                                                                                        // A non-integer slot makes the metric type null
                                                                                        // rather than keeping a previous value.
                                                                                        AnalyticsMetricTypeId = jsonObject.IsInteger ? (short)jsonObject.IntegerObject : (short?)null;
                                                                                        if (version > 30)
                                                                                        {
                                                                                            jsonObject = array[index++];
                                                                                            // The two warning interval counts fall back to 0 on
                                                                                            // a non-integer slot rather than becoming null.
                                                                                            ThresholdWarningReportTimeIntervalCount = jsonObject.IsInteger
                                                                                                ? (short)jsonObject.IntegerObject
                                                                                                : (short)0;
                                                                                            jsonObject = array[index++];
                                                                                            HistoricalWarningReportTimeIntervalCount = jsonObject.IsInteger
                                                                                                ? (short)jsonObject.IntegerObject
                                                                                                : (short)0;
                                                                                            jsonObject = array[index++];
                                                                                            // The interval type is nullable and becomes null on
                                                                                            // a non-integer slot.
                                                                                            IntervalTypeId = jsonObject.IsInteger ? (byte)jsonObject.IntegerObject : (byte?)null;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // PostDeserialization always runs last, after the fields of every version this array
            // carries have been assigned.
            PostDeserialization();
        }

        /// <summary>
        /// Writes named entries into the caller's dictionary through JsonSerializationBuilder.
        /// Unlike Write it has no version gates and no position rules. It adds _changeDate,
        /// _isActive and _metricTypeId, and leaves out the insight, severity, instruction and
        /// warning interval fields.
        /// </summary>
        public void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            // The entries chain in one statement. The trigger type entry alone passes the
            // Threshold trigger type as a third argument. The id is written twice, under both
            // JsonKeyId and JsonKeyIdLegacy.
            builder.AddEntry(JsonKeyAlertGroupId, _alertGroupId)
                .AddEntry(JsonKeyAlerGroupItemTriggerTypeBitFlags, _alertGroupItemBitFlags)

                .AddEntry(JsonKeyAlertSubtypeId, _alertSubtypeId)
                .AddEntry(JsonKeyAlertTriggerLevelId, _alertTriggerLevelId)
                .AddEntry(JsonKeyAlertTriggerTypeId, _alertTriggerTypeId, (byte)AlertTriggerType.Threshold)

                .AddEntry(JsonKeyAlertTypeId, _alertTypeId)
                .AddEntry(JsonKeyAssociatedObjectId, _associatedObjectId)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDataTypeId, _dataTypeId)

                .AddEntry(JsonKeyDataTypeModifier, DataTypeModifierByte)
                .AddEntry(JsonKeyEndpointNotificationTypeId, _endpointNotificationTypeId)
                .AddEntry(JsonKeyFilterType, (long)_filterType)
                .AddEntry(JsonKeyFilterTypeValue, _filterTypeValue)
                
                .AddEntry(JsonKeyHistoricalReportTimeIntervalCount, _historicalReportTimeIntervalCount)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIdLegacy, _id)
                .AddEntry(JsonKeyIsActive, _isActive)
                
                .AddEntry(JsonKeyListNotificationGroupIds, _listNotificationGroupIds)
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(JsonKeyNodeThresholdTypeId, _nodeThresholdTypeId)
                .AddEntry(JsonKeyNotificationTypeId, _notificationTypeId)
                
                .AddEntry(JsonKeyReminderFreqMinutesCritical, _reminderFreqMinutesCritical)
                .AddEntry(JsonKeyReminderFreqMinutesWarning, _reminderFreqMinutesWarning)
                .AddEntry(JsonKeyReportPriorityId, _reportPriorityId)
                .AddEntry(JsonKeyReportTypeId, _reportTypeId)
                
                .AddEntry(JsonKeySyntheticErrorTypeBitFlags, _syntheticErrorTypeBitFlags)
                .AddEntry(JsonKeyThreshold, _threshold)
                .AddEntry(JsonKeyThresholdPercentage, _thresholdPercentage)
                .AddEntry(JsonKeyThresholdReportTimeIntervalCount, _thresholdReportTimeIntervalCount)
                .AddEntry(JsonKeyThresholdUsesOrOperator, _thresholdUsesOrOperator)

                .AddEntry(JsonKeyTriggerConsecutiveRuns, _triggerConsecutiveRuns)
                .AddEntry(JsonKeyTriggerOperatorTypeId, _triggerOperatorTypeId)
                .AddEntry(JsonKeyTriggerRangeEnd, _triggerRangeEnd)
                .AddEntry(JsonKeyTriggerRangeStart, _triggerRangeStart)
                .AddEntry(JsonKeyTriggerRegexMatch, _triggerRegexMatch)
                .AddEntry(JsonKeyMetricTypeId, _metricTypeId);
            // DNS settings are added only for DNS test alerts, so for any other alert type these
            // four keys never reach the dictionary.
            if (_alertTypeId == (byte)AlertType.DnsTest)
            {
                builder.AddEntry(JsonKeyDnsNameFilter, _dnsNameFilter)
                    .AddEntry(JsonKeyDnsRecordTypeId, _dnsRecordTypeId)
                    .AddEntry(JsonKeyDnsRecordTypeBitFlags, _dnsRecordTypeBitFlags)
                    .AddEntry(JsonKeyDnsTtl, _dnsTtl);
            }
        }

        /// <summary>
        /// Mirrors the string-keyed overload with keys taken from
        /// SyntheticNodeTestAlertPropertyEnumSlice2 cast to byte. It writes the subtype through
        /// both AlertSubtypeId and AlertSubtypeIdOld, and the id only once. A field added to one
        /// overload needs the matching entry in the other.
        /// </summary>
        public void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
            // As in the string overload, only the trigger type entry passes the Threshold trigger
            // type as an extra argument.
            builder.AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertGroupId, _alertGroupId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlerGroupItemTriggerTypeBitFlags, _alertGroupItemBitFlags)

                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertSubtypeId, AlertSubtypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertSubtypeIdOld, AlertSubtypeIdOld)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertTriggerLevelId, _alertTriggerLevelId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertTriggerTypeId, _alertTriggerTypeId, (byte)AlertTriggerType.Threshold)

                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AlertTypeId, this._alertTypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.AssociatedObjectId, _associatedObjectId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ChangeDate, _changeDate)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DataTypeId, _dataTypeId)

                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DataTypeModifier, DataTypeModifierByte)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.EndpointNotificationTypeId, _endpointNotificationTypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.FilterType, (long)_filterType)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.FilterTypeValue, _filterTypeValue)
                
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.HistoricalReportTimeIntervalCount, _historicalReportTimeIntervalCount)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.Id, _id)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.IsActive, _isActive)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ListNotificationGroupIds, _listNotificationGroupIds)
                
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.MonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.NodeThresholdTypeId, _nodeThresholdTypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.NotificationTypeId, _notificationTypeId)
                
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ReminderFreqMinutesCritical, _reminderFreqMinutesCritical)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ReminderFreqMinutesWarning, _reminderFreqMinutesWarning)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ReportPriorityId, _reportPriorityId)
                
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ReportTypeId, _reportTypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.SyntheticErrorTypeBitFlags, _syntheticErrorTypeBitFlags)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.Threshold, _threshold)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ThresholdPercentage, _thresholdPercentage)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ThresholdReportTimeIntervalCount, _thresholdReportTimeIntervalCount)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.ThresholdUsesOrOperator, _thresholdUsesOrOperator)

                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.TriggerConsecutiveRuns, _triggerConsecutiveRuns)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.TriggerOperatorTypeId, _triggerOperatorTypeId)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.TriggerRangeEnd, _triggerRangeEnd)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.TriggerRangeStart, _triggerRangeStart)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.TriggerRegexMatch, _triggerRegexMatch)
                .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.MetricTypeId, _metricTypeId);

            // The byte-keyed DNS entries follow the same rule: they are written only when the
            // alert type is a DNS test.
            if (_alertTypeId == (byte)AlertType.DnsTest)
            {
                builder.AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DnsNameFilter, _dnsNameFilter)
                    .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DnsRecordTypeId, _dnsRecordTypeId)
                    .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DnsRecordTypeBitFlags, _dnsRecordTypeBitFlags)
                    .AddEntry((byte)SyntheticNodeTestAlertPropertyEnumSlice2.DnsTtl, _dnsTtl);
            }
        }
    }

#nullable restore
}
