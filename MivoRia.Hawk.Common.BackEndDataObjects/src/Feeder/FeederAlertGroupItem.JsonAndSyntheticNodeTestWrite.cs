/*
 * Converts a feeder alert group item to and from JSON in two forms: a positional array, produced
 * by Write and read back by Read, and keyed dictionaries filled by the two
 * WriteForSyntheticNodeTest overloads. Write and Read walk the same field order, and the item's
 * Version decides how far down a chain of nested version checks each one goes, so a field Write
 * puts at a given position must be taken back by Read at that same position. Read works out
 * version 1 from a short array, refills the object's fields and calls ClearLight, PrepareMatch and
 * PostDeserialization at fixed points. The dictionary writers ignore Version, key every entry, and
 * add DNS entries only for DNS alerts.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>,
                                        IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter
    {
        #region Feeder Synthetic Node Test writing 
        /// <summary>
        /// Writes all the fields into a JSON Object writer for JSON serialization
        /// </summary>
        /// <param name="writer"> JSON Object that were written into</param>
        public void Write(out JsonObject writer)
        {
            // The list is sized up front with JsonSize; the fields are positional, and their count
            // depends on how many version checks below pass.
            var listFields = new List<JsonObject>(JsonSize);

            // Every gate below is tested against this one local copy, so a single Write call uses
            // one consistent version for the whole array.
            byte version = Version;
            // The version is written as the first element only when it is above 1. Read tells the
            // two layouts apart by array length, so a version 1 array starts straight with _id and
            // has no version slot.
            if (version > 1)
                listFields.Add(new JsonObject(Version));
            // _id is always written, at index 0 for version 1 and at index 1 for later versions;
            // Read reads it with the same offset.
            listFields.Add(new JsonObject(_id));

            listFields.Add(new JsonObject(_alertGroupId));
            listFields.Add(new JsonObject(_alertTypeId));
            listFields.Add(new JsonObject(_alertSubtypeId));
            listFields.Add(new JsonObject(_alertTriggerTypeId));
            // The node threshold type slot exists only from version 2, so a version 1 array is
            // shorter by two elements: this one and the version slot.
            if (version > 1)
                listFields.Add(new JsonObject(_nodeThresholdTypeId));
            listFields.Add(new JsonObject(_alertTriggerLevelId));
            listFields.Add(new JsonObject(_monitorTypeBitFlags));
            listFields.Add(new JsonObject(_notificationTypeId));
            listFields.Add(new JsonObject(_threshold));
            listFields.Add(new JsonObject(_thresholdPercentage));
            listFields.Add(new JsonObject(_thresholdUsesOrOperator));
            listFields.Add(new JsonObject(_reportPriorityId));
            listFields.Add(new JsonObject(_thresholdReportTimeIntervalCount));
            listFields.Add(new JsonObject(_historicalReportTimeIntervalCount));
            listFields.Add(new JsonObject(_triggerOperatorTypeId));
            // A null range bound is written as the float default 0. For version 3 and up, the
            // presence flags added further down let Read turn it back into null. For versions 1
            // and 2 a null bound comes back as 0.
            listFields.Add(new JsonObject(_triggerRangeStart.GetValueOrDefault()));
            listFields.Add(new JsonObject(_triggerRangeEnd.GetValueOrDefault()));
            // _triggerRegexMatch is written as it is held; Read sets it back through
            // UpdateTriggerRegexMatch rather than writing the field directly.
            listFields.Add(new JsonObject(_triggerRegexMatch));
            listFields.Add(new JsonObject(_reminderFreqMinutesWarning));
            listFields.Add(new JsonObject(_reminderFreqMinutesCritical));

            // The loop counter is a byte to match CountNotificationGroupIds, and the count is read
            // once so the nested array is built from a single snapshot.
            byte count = CountNotificationGroupIds;
            // With at least one id, the ids go in as a nested array in one slot. With none, an
            // empty JsonObject takes the slot so later positions don't shift. Read only fills ids
            // when that slot is an array.
            if (0 < count)
            {
                // Each id is wrapped as its own JsonObject in list order, so Read rebuilds
                // _listNotificationGroupIds with the same order.
                List<JsonObject> listNotificationGroupIds = new List<JsonObject>(CountNotificationGroupIds);
                for (byte index = 0; index < count; index++)
                {
                    listNotificationGroupIds.Add(new JsonObject(_listNotificationGroupIds[index]));
                }

                listFields.Add(new JsonObject(listNotificationGroupIds));
            }
            else
                listFields.Add(new JsonObject());

            // Everything from here on is a chain of nested checks, each inside the last, so a
            // version writes every field of all lower gates plus its own. Gaps in the thresholds
            // mean some neighbouring versions give the same array; for example, versions 4 and 5
            // both stop after _associatedObjectId.
            if (version > 2)
            {
                // These two flags record whether each trigger range bound had a value, since the
                // bounds themselves were written earlier as plain floats with 0 for null.
                listFields.Add(new JsonObject(_triggerRangeStart.HasValue));
                listFields.Add(new JsonObject(_triggerRangeEnd.HasValue));

                // Version 3 stops after the two presence flags; version 4 adds
                // _associatedObjectId.
                if (version > 3)
                {
                    listFields.Add(new JsonObject(_associatedObjectId));
                
                    // There is no gate for version 5, so _alertGroupItemBitFlags first appears for
                    // version 6.
                    if (version > 5)
                    {
                        listFields.Add(new JsonObject(_alertGroupItemBitFlags));

                        if (version > 6)
                        {
                            listFields.Add(new JsonObject(_dataTypeId));

                            if (version > 7)
                            {
                                // The modifier is written through DataTypeModifierByte, while Read
                                // puts the value straight into _dataTypeModifier.
                                listFields.Add(new JsonObject(DataTypeModifierByte));
                                if (version > 8)
                                {
                                    listFields.Add(new JsonObject(_derivativeTypeId));

                                    if (version > 9)
                                    {
                                        // The filter type is stored as its byte value, and Read
                                        // casts the integer back to
                                        // AvailableAlertGroupItemFilterType.
                                        listFields.Add(new JsonObject((byte)_filterType));
                                        listFields.Add(new JsonObject(_filterTypeValue));

                                        // Versions 10 and 11 write the same fields, since the next
                                        // gate needs a version above 11.
                                        if (version > 11)
                                        {
                                            // Nullable values from here on are written as
                                            // JsonObject.Null when empty. Read only assigns them
                                            // when the slot holds an integer, so a Null slot
                                            // leaves the field as it was before Read.
                                            listFields.Add(_syntheticErrorTypeBitFlags.HasValue ? new JsonObject(_syntheticErrorTypeBitFlags.Value) : JsonObject.Null);
                                            listFields.Add(_triggerConsecutiveRuns.HasValue ? new JsonObject(_triggerConsecutiveRuns.Value) : JsonObject.Null);

                                            #region AlgorithmId 20
                                            // Versions 12 to 14 write the same fields; the two DNS
                                            // slots first appear for version 15.
                                            if (version > 14)
                                            {
                                                listFields.Add(_dnsRecordTypeId.HasValue ? new JsonObject(_dnsRecordTypeId.Value) : JsonObject.Null);
                                                listFields.Add(_dnsTtl.HasValue ? new JsonObject(_dnsTtl.Value) : JsonObject.Null);

                                                // A null or empty _dnsNameFilter is written as
                                                // JsonObject.Null, so Read sees no string and
                                                // doesn't set DnsNameFilter.
                                                if (version > 15)
                                                {
                                                    listFields.Add(!String.IsNullOrEmpty(_dnsNameFilter) ? new JsonObject(_dnsNameFilter) : JsonObject.Null);

                                                    // Versions 16 to 18 write the same fields;
                                                    // _endpointNotificationTypeId needs version 19 or
                                                    // higher.
                                                    if (version > 18)
                                                    {
                                                        listFields.Add(new JsonObject(_endpointNotificationTypeId));
                                                        if (version > 19)
                                                        {
                                                            // An empty string and a null for _alertInstructions
                                                            // both become JsonObject.Null, so Read can't tell
                                                            // them apart.
                                                            listFields.Add(!String.IsNullOrEmpty(_alertInstructions) ? new JsonObject(_alertInstructions) : JsonObject.Null);

                                                            #region AlertGroupSyntheticImporter V6
                                                            // Versions 20 and 21 write the same fields; the
                                                            // report type slot first appears for version 22.
                                                            if (version > 21)
                                                            {
                                                                listFields.Add(_reportTypeId.HasValue ? new JsonObject(_reportTypeId.Value) : JsonObject.Null);
                                                                #region AlertGroupSyntheticImporter V7
                                                                // Version 24 adds six slots in a fixed order, and
                                                                // Read reads them back in that same order.
                                                                if (version > 23)
                                                                {
                                                                    listFields.Add(new JsonObject(_nameValue));
                                                                    listFields.Add(new JsonObject(_dimensionTypeId));
                                                                    listFields.Add(new JsonObject(_insightIndicatorKey));
                                                                    listFields.Add(new JsonObject(_insightTracepointId));
                                                                    listFields.Add(new JsonObject(_insightTracepointKey));
                                                                    // A null _thresholdUniqueUsers is written as 0, and
                                                                    // Read turns 0 back into null, so 0 and null both
                                                                    // come back as null.
                                                                    listFields.Add(new JsonObject(_thresholdUniqueUsers.GetValueOrDefault()));

                                                                    if (version > 24)
                                                                    {
                                                                        // From version 25 these values are written through
                                                                        // properties rather than backing fields, and Read
                                                                        // assigns them through the same properties.
                                                                        listFields.Add(new JsonObject(DisplayTestTypeBitFlags));
                                                                        listFields.Add(new JsonObject(ThresholdNodeToNodeCorrelation));

                                                                        #region AlertGroupSyntheticImporter V19
                                                                        if (version > 25)
                                                                        {
                                                                            listFields.Add(new JsonObject(_dnsRecordTypeBitFlags));

                                                                            #region AlertGroupSyntheticImporter V24
                                                                            if (version > 26)
                                                                            {
                                                                                listFields.Add(new JsonObject(ThresholdCritical));

                                                                                #region AlertGroupSyntheticImporter V25
                                                                                if (version > 27)
                                                                                {
                                                                                    listFields.Add(new JsonObject(ThresholdSeverity));

                                                                                    #region AlertGroupSyntheticImporter V27
                                                                                    // There is no gate for version 29, so
                                                                                    // AnalyticsMetricTypeId needs version 30 or higher,
                                                                                    // and versions 28 and 29 write the same fields.
                                                                                    if (version > 29)
                                                                                    {
                                                                                        listFields.Add(new JsonObject(AnalyticsMetricTypeId));

                                                                                        #region AlertGroupSyntheticImporter V31
                                                                                        // Version 31 and above add the last three slots. A
                                                                                        // new field belongs inside this block behind a new
                                                                                        // higher gate, with the matching read added at the
                                                                                        // same depth in Read.
                                                                                        if (version > 30)
                                                                                        {
                                                                                            listFields.Add(new JsonObject(ThresholdWarningReportTimeIntervalCount));
                                                                                            listFields.Add(new JsonObject(HistoricalWarningReportTimeIntervalCount));
                                                                                            listFields.Add(new JsonObject(IntervalTypeId));
                                                                                        }
                                                                                        #endregion
                                                                                    }
                                                                                    #endregion
                                                                                }
                                                                                #endregion
                                                                            }
                                                                            #endregion
                                                                        }
                                                                        #endregion
                                                                    }
                                                                }
                                                                #endregion
                                                            }
                                                            #endregion
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The finished list becomes a single JSON array, and that array is what Read takes as
            // its reader.
            writer = new JsonObject(listFields);
        }

        /// <summary>
        /// Reads all the fields from a JSON Object reader after JSON serialization
        /// </summary>
        /// <param name="reader"> JSON Object that is used to get all the fields</param>
        public void Read(JsonObject reader)
        {
            // Both markers are reset before any field is read, for every version, so a JSON read
            // never keeps state left over from an earlier read of this object.
            _isReadFromBinary = false;
            _syntheticNodeTestVersion = null;
            // The array is checked against JsonSizeV1 before the version is known; the tighter
            // JsonSize check happens only once a version slot has been found.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> listFields = reader.ArrayObject;
            int indexField = 0;

            // An array shorter than JsonSizeV2 has no version slot, so Version is set to 1 and
            // indexField stays 0, which makes element 0 the _id.
            if (listFields.Count < JsonSizeV2)
                Version = 1;
            else
            {
                // indexField moves past the version slot here, so for every later version _id is
                // read from index 1.
                Version = (byte)listFields[indexField++].IntegerObject;
                reader.ValidateArray(JsonSize);
            }
            // Every gate below compares against this local copy, matching the single snapshot
            // Write uses.
            byte version = Version;

            // Each read moves indexField forward by one, so the order of these statements must
            // match the order of the Add calls in Write exactly.
            _id = (int)listFields[indexField++].IntegerObject;

            _alertGroupId = (int)listFields[indexField++].IntegerObject;
            _alertTypeId = (byte)listFields[indexField++].IntegerObject;
            _alertSubtypeId = (ushort)listFields[indexField++].IntegerObject;
            _alertTriggerTypeId = (byte)listFields[indexField++].IntegerObject;
            if (version > 1)
                _nodeThresholdTypeId = (byte)listFields[indexField++].IntegerObject;
            _alertTriggerLevelId = (byte)listFields[indexField++].IntegerObject;
            _monitorTypeBitFlags = listFields[indexField++].IntegerObject;
            _notificationTypeId = (byte)listFields[indexField++].IntegerObject;
            _threshold = listFields[indexField++].IntegerObject;
            // The float fields come in through FloatObject and are cast down to float.
            _thresholdPercentage = (float)listFields[indexField++].FloatObject;
            _thresholdUsesOrOperator = listFields[indexField++].BooleanObject;
            _reportPriorityId = (byte)listFields[indexField++].IntegerObject;
            _thresholdReportTimeIntervalCount = (short)listFields[indexField++].IntegerObject;
            _historicalReportTimeIntervalCount = (short)listFields[indexField++].IntegerObject;
            _triggerOperatorTypeId = (byte)listFields[indexField++].IntegerObject;
            // Both bounds start out with a value here. For version 3 and up, the presence flags
            // further down set them back to null when Write found them empty.
            _triggerRangeStart = new float?((float)listFields[indexField++].FloatObject);
            _triggerRangeEnd = new float?((float)listFields[indexField++].FloatObject);
            // The regex text goes through UpdateTriggerRegexMatch instead of straight into
            // _triggerRegexMatch.
            UpdateTriggerRegexMatch(listFields[indexField++].StringObject, false);
            _reminderFreqMinutesWarning = (short)listFields[indexField++].IntegerObject;
            _reminderFreqMinutesCritical = (short)listFields[indexField++].IntegerObject;
            
            // Any ids from before are cleared so a reused object ends up holding only the ids from
            // this array. The list instance is kept, and a new list is made only when it is null
            // and ids are present.
            if (_listNotificationGroupIds != null)
                _listNotificationGroupIds.Clear();
            // This slot always takes up one position, whether it holds the nested id array or the
            // empty JsonObject Write puts there when there are no ids.
            JsonObject arrayNotificationGroupIds = listFields[indexField++];
            // A slot that isn't an array leaves the list empty, or null if it was never created.
            if (arrayNotificationGroupIds.IsArray)
            {
                IList<JsonObject> listNotificationGroupIds = arrayNotificationGroupIds.ArrayObject;
                int count = listNotificationGroupIds.Count;

                if (0 < count)
                {
                    if (_listNotificationGroupIds == null)
                        _listNotificationGroupIds = new List<int>(count);
                    for (byte index = 0; index < count; index++)
                    {
                        _listNotificationGroupIds.Add((int)listNotificationGroupIds[index].IntegerObject);
                    }
                }
            }
            // ClearLight runs once the base fields and ids are loaded and before any versioned
            // field is read.
            ClearLight();

            // Only version 3 and up carry the presence flags. For older versions both range bounds
            // keep the values read above, so 0 stays 0.
            if (version > 2)
            {
                // A false flag means Write replaced a null with 0 for this bound, so the bound is
                // set back to null.
                bool isColumnObjectValueFound = listFields[indexField++].BooleanObject;
                if (!isColumnObjectValueFound)
                    _triggerRangeStart = null;
                isColumnObjectValueFound = listFields[indexField++].BooleanObject;
                if (!isColumnObjectValueFound)
                    _triggerRangeEnd = null;

                if (version > 3)
                {
                    // Versions 4 and 5 stop here, as in Write.
                    _associatedObjectId = (int)listFields[indexField++].IntegerObject;
                
                    if (version > 5)
                    {
                        _alertGroupItemBitFlags = (int)listFields[indexField++].IntegerObject;
                        // PrepareMatch runs right after the bit flags are loaded, so only versions
                        // 6 and above reach it.
                        PrepareMatch();

                        if (version > 6)
                        {
                            _dataTypeId = (byte)listFields[indexField++].IntegerObject;

                            if (version > 7)
                            {
                                // The value goes straight into the backing field, although Write
                                // took it from DataTypeModifierByte.
                                _dataTypeModifier =  (byte)listFields[indexField++].IntegerObject;

                                if (version > 8)
                                {
                                    _derivativeTypeId = (byte)listFields[indexField++].IntegerObject;

                                    if (version > 9)
                                    {
                                        // The integer is cast back to
                                        // AvailableAlertGroupItemFilterType without a range check.
                                        _filterType = (AvailableAlertGroupItemFilterType)listFields[indexField++].IntegerObject;
                                        // The filter value is assigned through the FilterTypeValue
                                        // property, while Write reads the _filterTypeValue field.
                                        FilterTypeValue = listFields[indexField++].StringObject;

                                        if (version > 11)
                                        {

                                            // objectKey is reused for each nullable slot. Each
                                            // field is assigned only when its slot holds an
                                            // integer, so a JsonObject.Null slot leaves the field
                                            // with whatever it held before this Read.
                                            JsonObject objectKey = listFields[indexField++];
                                            if(objectKey.IsInteger)
                                                _syntheticErrorTypeBitFlags = (int)objectKey.IntegerObject;
                                            

                                            // _triggerConsecutiveRuns follows the same rule: a
                                            // Null slot leaves it unchanged.
                                            objectKey = listFields[indexField++];
                                            if (objectKey.IsInteger)
                                                _triggerConsecutiveRuns = (int)objectKey.IntegerObject;

                                            #region AlgorithmId 20
                                            if (version > 14)
                                            {
                                                // The DNS record type and TTL are read only for
                                                // version 15 and above, matching the AlgorithmId 20
                                                // block in Write.
                                                objectKey = listFields[indexField++];
                                                if (objectKey.IsInteger)
                                                    _dnsRecordTypeId = (int)objectKey.IntegerObject;

                                                objectKey = listFields[indexField++];
                                                if (objectKey.IsInteger)
                                                    _dnsTtl = objectKey.IntegerObject;

                                                if (version > 15)
                                                {
                                                    // Write puts JsonObject.Null here for a null or
                                                    // empty filter, so DnsNameFilter is set only when a
                                                    // string is present.
                                                    objectKey = listFields[indexField++];
                                                    if (objectKey.IsString)
                                                        DnsNameFilter = objectKey.StringObject;

                                                    if (version > 18)
                                                    {
                                                        _endpointNotificationTypeId = (byte)listFields[indexField++].IntegerObject;
                                                        if (version > 19)
                                                        {
                                                            // AlertInstructionsInfo is set only when the slot
                                                            // holds a string, the matching read for
                                                            // _alertInstructions written in Write.
                                                            objectKey = listFields[indexField++];
                                                            if (objectKey.IsString)
                                                                AlertInstructionsInfo = objectKey.StringObject;
                                                                

                                                            #region AlgorithmId 21
                                                            if (version > 21)
                                                            {
                                                                // A non-integer report type slot leaves
                                                                // _reportTypeId unchanged. Note that the dictionary
                                                                // writers put this field under a key rather than a
                                                                // position.
                                                                objectKey = listFields[indexField++];
                                                                if (objectKey.IsInteger)
                                                                    _reportTypeId = (byte)objectKey.IntegerObject;

                                                                #region AlgorithmId 22
                                                                if (version > 23)
                                                                {
                                                                    // These string slots are read through StringObject
                                                                    // with no type check, unlike the nullable slots
                                                                    // around them.
                                                                    NameValue = listFields[indexField++].StringObject;
                                                                    _dimensionTypeId = (ushort)listFields[indexField++].IntegerObject;
                                                                    InsightIndicatorKey = listFields[indexField++].StringObject;
                                                                    objectKey = listFields[indexField++];
                                                                    // A non-integer tracepoint id gives null, so unlike
                                                                    // the slots above, this field is always overwritten.
                                                                    _insightTracepointId = objectKey.IsInteger ? (int)objectKey.IntegerObject : (int?)null;
                                                                    InsightTracepointKey = listFields[indexField++].StringObject;
                                                                    // Write puts 0 here for null, so a 0 read back is
                                                                    // turned into null. For example, a stored value of 0
                                                                    // comes back as null, not 0.
                                                                    _thresholdUniqueUsers = (Int64)listFields[indexField++].IntegerObject;
                                                                    if (_thresholdUniqueUsers.GetValueOrDefault() == 0)
                                                                        _thresholdUniqueUsers = null;

                                                                    if (version > 24)
                                                                    {
                                                                        // From version 25 the values are assigned through
                                                                        // properties, the same ones Write reads them from.
                                                                        DisplayTestTypeBitFlags = listFields[indexField++].IntegerObject;
                                                                        ThresholdNodeToNodeCorrelation = (int)listFields[indexField++].IntegerObject;

                                                                        #region AlgorithmId 24
                                                                        if (version > 25)
                                                                        {
                                                                            _dnsRecordTypeBitFlags = listFields[indexField++].IntegerObject;

                                                                            #region AlgorithmId 25
                                                                            if (version > 26)
                                                                            {
                                                                                ThresholdCritical = listFields[indexField++].IntegerObject;

                                                                                #region AlgorithmId 26
                                                                                if (version > 27)
                                                                                {
                                                                                    // Convert.ToByte throws an OverflowException when
                                                                                    // the value is outside 0 to 255, unlike the plain
                                                                                    // byte casts used elsewhere, which don't check the
                                                                                    // range.
                                                                                    ThresholdSeverity = Convert.ToByte(listFields[indexField++].IntegerObject);

                                                                                    #region AlgorithmId 28
                                                                                    if (version > 29)
                                                                                    {
                                                                                        // A non-integer slot gives a null
                                                                                        // AnalyticsMetricTypeId.
                                                                                        objectKey = listFields[indexField++];
                                                                                        AnalyticsMetricTypeId = objectKey.IsInteger ? (short)objectKey.IntegerObject : (short?)null;

                                                                                        #region AlgorithmId 31
                                                                                        if (version > 30)
                                                                                        {
                                                                                            // Unlike the nullable fields, a non-integer slot
                                                                                            // gives 0 for both warning interval counts rather
                                                                                            // than leaving them unchanged.
                                                                                            objectKey = listFields[indexField++];
                                                                                            ThresholdWarningReportTimeIntervalCount = objectKey.IsInteger ? (short)objectKey.IntegerObject : (short)0;

                                                                                            objectKey = listFields[indexField++];
                                                                                            HistoricalWarningReportTimeIntervalCount = objectKey.IsInteger ? (short)objectKey.IntegerObject : (short)0;

                                                                                            objectKey = listFields[indexField++];
                                                                                            // A non-integer slot gives a null IntervalTypeId.
                                                                                            // This is the deepest read, so a new version's
                                                                                            // fields go below it in a new, higher gate.
                                                                                            IntervalTypeId = objectKey.IsInteger ? (byte)objectKey.IntegerObject : (byte?)null;
                                                                                        }
                                                                                        #endregion
                                                                                    }
                                                                                    #endregion
                                                                                }
                                                                                #endregion
                                                                            }
                                                                            #endregion
                                                                        }
                                                                        #endregion
                                                                    }
                                                                }
                                                                #endregion
                                                            }
                                                            #endregion
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // PostDeserialization runs last, once every field for this version has been read,
            // whatever the version.
            PostDeserialization();
        }

        /// <summary>
        /// Writes all the fields into a JSON Dictionary writer for JSON serialization
        /// </summary>
        /// <param name="writer"> JSON Dictionary that were written into</param>
        public void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer)
        {
            // Entries are keyed by name, not by position, so unlike Write the order here doesn't
            // matter, and Version and the version gates play no part.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            // Several calls pass a third argument that matches the field's own default or starting
            // value, such as 0, default(Byte) or (Byte)1 for the trigger type. This form also adds
            // _changeDate, _isActive and _metricTypeId, none of which are in the positional array,
            // and leaves out array fields such as _derivativeTypeId and _alertInstructions.
            builder.AddEntry(JsonKeyAlertGroupId, _alertGroupId, 0)
                .AddEntry(JsonKeyAlertGroupItemBitFlags, _alertGroupItemBitFlags, 0)
                .AddEntry(JsonKeyAlertSubtypeId, _alertSubtypeId, default(UInt16))
                .AddEntry(JsonKeyAlertTriggerLevelId, _alertTriggerLevelId, default(Byte))
                .AddEntry(JsonKeyAlertTriggerTypeId, _alertTriggerTypeId, (Byte)1)
                .AddEntry(JsonKeyAlertTypeId, _alertTypeId, default(Byte))
                .AddEntry(JsonKeyAssociatedObjectId, _associatedObjectId, 0)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDataTypeId, _dataTypeId, default(Byte))
                .AddEntry(JsonKeyDataTypeModifier, DataTypeModifierByte, default(Byte))
                .AddEntry(JsonKeyEndpointNotificationTypeId, _endpointNotificationTypeId, default(Byte))
                .AddEntry(JsonKeyFilterType, (long)_filterType)
                .AddEntry(JsonKeyFilterTypeValue, _filterTypeValue)
                .AddEntry(JsonKeyHistoricalReportTimeIntervalCount, _historicalReportTimeIntervalCount, default(Int16))
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIdOld, _id) // This is for backwards compatible so Synthetic Master Alert Tests will still record the data.
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyListNotificationGroupIds, _listNotificationGroupIds)
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(JsonKeyNodeThresholdTypeId, _nodeThresholdTypeId, default(Byte))
                .AddEntry(JsonKeyNotificationTypeId, _notificationTypeId, default(Byte))
                .AddEntry(JsonKeyReminderFreqMinutesCritical, _reminderFreqMinutesCritical, default(Int16))
                .AddEntry(JsonKeyReminderFreqMinutesWarning, _reminderFreqMinutesWarning, default(Int16))
                .AddEntry(JsonKeyReportPriorityId, _reportPriorityId, default(Byte))
                .AddEntry(JsonKeyReportTypeId, _reportTypeId, default(Byte))
                .AddEntry(JsonKeySyntheticErrorTypeBitFlags, _syntheticErrorTypeBitFlags)
                .AddEntry(JsonKeyThreshold, _threshold)
                .AddEntry(JsonKeyThresholdPercentage, _thresholdPercentage)
                .AddEntry(JsonKeyThresholdReportTimeIntervalCount, _thresholdReportTimeIntervalCount, default(Int16))
                .AddEntry(JsonKeyThresholdUsesOrOperator, _thresholdUsesOrOperator)
                .AddEntry(JsonKeyTriggerConsecutiveRuns, _triggerConsecutiveRuns)
                .AddEntry(JsonKeyTriggerOperatorTypeId, _triggerOperatorTypeId, default(Byte))
                .AddEntry(JsonKeyTriggerRangeEnd, _triggerRangeEnd)
                .AddEntry(JsonKeyTriggerRangeStart, _triggerRangeStart)
                .AddEntry(JsonKeyTriggerRegexMatch, _triggerRegexMatch)
                .AddEntry(JsonKeyMetricTypeId, _metricTypeId);

            // The four DNS entries are added only when _alertTypeId equals AvailableAlertType.Dns,
            // so other alert types never carry DNS keys even if those fields hold values.
            if (_alertTypeId == (byte)AvailableAlertType.Dns)
            {
                builder.AddEntry(JsonKeyDnsNameFilter, _dnsNameFilter)
                .AddEntry(JsonKeyDnsRecordTypeId, _dnsRecordTypeId)
                .AddEntry(JsonKeyDnsRecordTypeBitFlags, _dnsRecordTypeBitFlags)
                .AddEntry(JsonKeyDnsTtl, _dnsTtl);
            }
        }

        /// <summary>
        /// Writes all the fields into a JSON Dictionary writer for JSON serialization
        /// </summary>
        /// <param name="writer"> JSON Dictionary that were written into</param>
        public void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer)
        {
            // Same entries as the string-keyed overload, but keyed by byte constants and written
            // through JsonSerializationByteBuilder.
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
            // Unlike the string-keyed overload, the subtype is taken from the AlertSubtypeId
            // property, AlertSubtypeIdOld gets its own entry, and there is no second id entry
            // under an old key.
            builder.AddEntry(JsonKeyAlertGroupIdB, _alertGroupId, 0)
                .AddEntry(JsonKeyAlertGroupItemBitFlagsB, _alertGroupItemBitFlags, 0)
                .AddEntry(JsonKeyAlertSubtypeIdB, AlertSubtypeId, default(UInt16))
                .AddEntry(JsonKeyAlertSubtypeIdOldB, AlertSubtypeIdOld, default(Byte))
                .AddEntry(JsonKeyAlertTriggerLevelIdB, _alertTriggerLevelId, default(Byte))
                .AddEntry(JsonKeyAlertTriggerTypeIdB, _alertTriggerTypeId, (Byte)1)
                .AddEntry(JsonKeyAlertTypeIdB, _alertTypeId, default(Byte))
                .AddEntry(JsonKeyAssociatedObjectIdB, _associatedObjectId, 0)
                .AddEntry(JsonKeyChangeDateB, _changeDate)
                .AddEntry(JsonKeyDataTypeIdB, _dataTypeId, default(Byte))
                .AddEntry(JsonKeyDataTypeModifierB, DataTypeModifierByte, default(Byte))
                .AddEntry(JsonKeyEndpointNotificationTypeIdB, _endpointNotificationTypeId, default(Byte))
                .AddEntry(JsonKeyFilterTypeB, (long)_filterType)
                .AddEntry(JsonKeyFilterTypeValueB, _filterTypeValue)
                .AddEntry(JsonKeyHistoricalReportTimeIntervalCountB, _historicalReportTimeIntervalCount, default(Int16))
                .AddEntry(JsonKeyIdB, _id)
                .AddEntry(JsonKeyIsActiveB, _isActive)
                .AddEntry(JsonKeyListNotificationGroupIdsB, _listNotificationGroupIds)
                .AddEntry(JsonKeyMonitorTypeBitFlagsB, _monitorTypeBitFlags)
                .AddEntry(JsonKeyNodeThresholdTypeIdB, _nodeThresholdTypeId, default(Byte))
                .AddEntry(JsonKeyNotificationTypeIdB, _notificationTypeId, default(Byte))
                .AddEntry(JsonKeyReminderFreqMinutesCriticalB, _reminderFreqMinutesCritical, default(Int16))
                .AddEntry(JsonKeyReminderFreqMinutesWarningB, _reminderFreqMinutesWarning, default(Int16))
                .AddEntry(JsonKeyReportPriorityIdB, _reportPriorityId, default(Byte))
                .AddEntry(JsonKeyReportTypeIdB, _reportTypeId, default(Byte))
                .AddEntry(JsonKeySyntheticErrorTypeBitFlagsB, _syntheticErrorTypeBitFlags)
                .AddEntry(JsonKeyThresholdB, _threshold)
                .AddEntry(JsonKeyThresholdPercentageB, _thresholdPercentage)
                .AddEntry(JsonKeyThresholdReportTimeIntervalCountB, _thresholdReportTimeIntervalCount, default(Int16))
                .AddEntry(JsonKeyThresholdUsesOrOperatorB, _thresholdUsesOrOperator)
                .AddEntry(JsonKeyTriggerConsecutiveRunsB, _triggerConsecutiveRuns)
                .AddEntry(JsonKeyTriggerOperatorTypeIdB, _triggerOperatorTypeId, default(Byte))
                .AddEntry(JsonKeyTriggerRangeEndB, _triggerRangeEnd)
                .AddEntry(JsonKeyTriggerRangeStartB, _triggerRangeStart)
                .AddEntry(JsonKeyTriggerRegexMatchB, _triggerRegexMatch)
                .AddEntry(JsonKeyMetricTypeIdB, _metricTypeId);

            // As in the string-keyed overload, the DNS entries are added only for DNS alert types.
            if (_alertTypeId == (byte)AvailableAlertType.Dns)
            {
                builder.AddEntry(JsonKeyDnsNameFilterB, _dnsNameFilter)
                .AddEntry(JsonKeyDnsRecordTypeIdB, _dnsRecordTypeId)
                .AddEntry(JsonKeyDnsRecordTypeBitFlagsB, _dnsRecordTypeBitFlags)
                .AddEntry(JsonKeyDnsTtlB, _dnsTtl);
            }
        }
        #endregion
    }
}
