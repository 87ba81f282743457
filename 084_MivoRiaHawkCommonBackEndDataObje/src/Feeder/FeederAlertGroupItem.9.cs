/*
 * Describes an alert group item as one line of key=value text, and reads and writes it in two
 * binary layouts. The main layout in Write and Read follows the object's Version: above 20 the
 * whole object goes through JsonObject BSON, and otherwise fields are added one version step at a
 * time. The second layout, in WriteForSyntheticNodeTest and ReadForSyntheticNodeTest, follows a
 * caller-supplied versionTest byte that has its own thresholds. Each writer and its reader must
 * list the same fields in the same order. The readers also call helpers such as ClearLight and
 * PrepareMatch once the fields those helpers follow have been read.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IFeederSyntheticNodeTestDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize
    {
        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // The core fields are always written. Each later part is appended only when its value
            // is set or positive, so a default item gives a short string.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Enum casts print member names, and an undefined id prints as its number. Monitor
            // flags print in lowercase hex, so 255 becomes "ff". The percentage keeps two
            // decimals, so 12.5 becomes "12.50". The OR flag prints as "y" or "n".
            sb.AppendFormat(CultureInfo.InvariantCulture, "id={0}, group={1}, type={2}, sub_type={3}, trig_type={4}, level_type={5}, monitor_flags={6}, notify_type={7}, end_notify_type={8}, thresh={9}, thresh_pct={10:f2}, thresh_or={11}",
                _id, _alertGroupId, (AvailableAlertType)_alertTypeId, (AvailableAlertSubtype)_alertSubtypeId, (AvailableAlertTriggerType)_alertTriggerTypeId, (AvailableAlertTriggerLevel)_alertTriggerLevelId, _monitorTypeBitFlags.ToString("x", CultureInfo.InvariantCulture),
                (AvailableNotificationType)_notificationTypeId, (AvailableNotificationType)_endpointNotificationTypeId, _threshold, _thresholdPercentage, (_thresholdUsesOrOperator ? "y" : "n"));

            // Only a positive value is shown; zero and negative values are left out.
            if (0L < ThresholdCritical) sb.Append($", thresh_crit={ThresholdCritical}");

            // This prints as a comparison ("outageScore >= N") rather than as a key=value pair,
            // and only when the severity is positive.
            if (0 < ThresholdSeverity) sb.Append($", outageScore >= {ThresholdSeverity}");

            // An InnovaAlert item always shows its associated object id, even when it is 0. Other
            // types show it only when it is positive.
            if (0 < _associatedObjectId || AvailableAlertType.InnovaAlert == (AvailableAlertType)_alertTypeId)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", assoc_obj_id={0}", _associatedObjectId);

            // DNS fields are shown only for DnsTrace items, the same type test the binary writers
            // use before the DNS fields.
            if (AvailableAlertType.DnsTrace == (AvailableAlertType)_alertTypeId)
            {
                var flags = DnsRecordTypeBitFlags;
                // The flags are expanded to flag names by EnumerationUtility, and only when at
                // least one bit is set.
                if (0L < flags) sb.Append($", dns_record={EnumerationUtility.GetBitFlagsString<AvailableDnsTraceTypeBitFlags>(flags, false, true)}");
                if (_dnsTtl.HasValue) sb.AppendFormat(CultureInfo.InvariantCulture, ", dns_ttl={0}", _dnsTtl.Value);
                if (!string.IsNullOrEmpty(_dnsNameFilter)) sb.AppendFormat(CultureInfo.InvariantCulture, ", dns_nameValue={0}", _dnsNameFilter);
            }

            if (DoTreatAsPageFailure) sb.Append(", treat_as_page_failure");

            if (0 < _nodeThresholdTypeId)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", node_thresh_type={0}", (AvailableNodeThresholdType)_nodeThresholdTypeId);
            if (0 < _thresholdReportTimeIntervalCount)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", thresh_rpt_intrvl_count={0}", _thresholdReportTimeIntervalCount);
            if (0 < ThresholdWarningReportTimeIntervalCount)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", thresh_war_rpt_intrvl_count={0}", ThresholdWarningReportTimeIntervalCount);
            // A null unique-user threshold counts as 0 and is left out.
            if (0L < (_thresholdUniqueUsers ?? 0L))
                sb.Append($", thresh_unq_usrs={_thresholdUniqueUsers}");
            if (0 < _historicalReportTimeIntervalCount)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", hist_rpt_intrvl_count={0}", _historicalReportTimeIntervalCount);
            if (0 < HistoricalWarningReportTimeIntervalCount)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", hist_war_rpt_intrvl_count={0}", HistoricalWarningReportTimeIntervalCount);
            // IntervalTypeId is shown whenever it is not null, including 0.
            if (null != IntervalTypeId) sb.Append($", interval_type={IntervalTypeId}");

            // The trigger operator is always shown. The regex and the numeric range are
            // alternatives: the range bounds appear only when no regex is set.
            sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_op={0}", (AvailableOperatorType)_triggerOperatorTypeId);
            if (null == _triggerRegexMatch)
            {
                if (_triggerRangeStart.HasValue)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_range_start={0}", _triggerRangeStart);
                }
                if (_triggerRangeEnd.HasValue)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_range_end={0}", _triggerRangeEnd);
                }
            }
            else
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_regex_match={0}", _triggerRegexMatch);
            }
            // A consecutive-run count is shown only when consecutivity checking is on and the
            // count is positive. A null count counts as 0.
            if (DoCheckForConsecutivity && 0 < (_triggerConsecutiveRuns ?? 0))
                sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_consec={0}", _triggerConsecutiveRuns.Value);
            if (0 < _syntheticErrorTypeBitFlags.GetValueOrDefault())
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", synth_error_types={0}", EnumerationUtility.GetBitFlagsString<AvailableSyntheticErrorTypeFlags>((long)_syntheticErrorTypeBitFlags.Value, false, true));
            }
            if (0 < _reminderFreqMinutesWarning)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", rem_freq_min_warn={0}", _reminderFreqMinutesWarning);
            if (0 < _reminderFreqMinutesCritical)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", rem_freq_min_crit={0}", _reminderFreqMinutesCritical);

            // The default AbsoluteValue data type is left out. The modifier is shown only for
            // CustomMultiplier, with three decimals, so 1.5 prints as "1.500".
            if (AvailablePartitionTestReportMetricDataType.AbsoluteValue != (AvailablePartitionTestReportMetricDataType)_dataTypeId)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", data_type={0}", (AvailablePartitionTestReportMetricDataType)_dataTypeId);
                if (AvailablePartitionTestReportMetricDataType.CustomMultiplier == (AvailablePartitionTestReportMetricDataType)_dataTypeId)
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", data_type_modifier={0:f3}", _dataTypeModifier);
            }
            if (0 < _derivativeTypeId)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", derivative_type={0}", (AvailablePartitionTestReportMetricDerivativeType)_derivativeTypeId);
            if (HasFilterTypeMatch)
            {
                // A Header filter shows only its type. Every other filter type also shows its
                // value in quotes, for example "step_type=X (value='abc')".
                sb.AppendFormat(CultureInfo.InvariantCulture, ", step_type={0}{1}",
                                _filterType,
                                (AvailableAlertGroupItemFilterType.Header != _filterType) ? (" (value='" + _filterTypeValue + "')") : string.Empty);
            }
            if (0 < _dimensionTypeId)
                sb.Append($", dimension={_dimensionTypeId}");
            if (null != _metricTypeId) sb.AppendFormat(CultureInfo.InvariantCulture, ", metric={0}", (AvailablePartitionTestReportMetricType)_metricTypeId.Value);
            if (null != _scheduleId) sb.AppendFormat(CultureInfo.InvariantCulture, ", sched_id={0}", _scheduleId.Value);
            if (_reportTypeId.HasValue)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", report_type={0}", (AvailablePartitionTestReportType)_reportTypeId.Value);

            if (!string.IsNullOrEmpty(_insightIndicatorKey)) sb.Append($", insight_indicator_key={_insightIndicatorKey}");
            // A tracepoint id takes precedence, and the tracepoint key is shown only when no id is
            // set.
            if (_insightTracepointId.HasValue) sb.Append($", insight_tracepoint_id={_insightTracepointId.Value}");
            else if (!string.IsNullOrEmpty(_insightTracepointKey)) sb.Append($", insight_tracepoint_key={_insightTracepointKey}");
            if (DisplayTestTypeBitFlags > 0L) sb.Append($", display_test_type_flags={EnumerationUtility.GetBitFlagsString<AvailableDisplayLevelTestTypes>(DisplayTestTypeBitFlags, true, true)}");
            if (ThresholdNodeToNodeCorrelation > 0) sb.Append($", threshold_node_to_node_correlation={ThresholdNodeToNodeCorrelation}");
            if (AnalyticsMetricTypeId.HasValue) sb.Append($", analytics_metric_type_id={AnalyticsMetricTypeId.Value}");

            return sb.ToString();
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The base fields are written first, and Version then sets the layout. Each later
            // field is guarded by "n < v". A version 5 object, for example, writes an Int32 for
            // monitor flags, the range presence flags, _associatedObjectId and _isActive, and
            // nothing after them.
            base.Write(writer);
            var v = Version;
            // Versions above 20 write the whole object as BSON and return. The binary fields and
            // the end-of-record marker below are then not written by this method, and Read takes
            // the same early exit.
            if (20 < v)
            {
                JsonObject.WriteBson(this, writer, true, (byte)4);
                return;
            }
            writer.Write(_id);
            writer.Write(_alertGroupId);
            writer.Write(_alertTypeId);
            // The subtype is narrowed to one byte, so a value above 255 loses its high bits; 300
            // is written as 44.
            writer.Write((byte)_alertSubtypeId);
            writer.Write(_alertTriggerTypeId);
            if (1 < v) writer.Write(_nodeThresholdTypeId);
            writer.Write(_alertTriggerLevelId);
            // From version 13 the flags take eight bytes. Older versions cast them to Int32, which
            // drops any bits above bit 31.
            if (12 < v) writer.Write(_monitorTypeBitFlags);
            else writer.Write((int)_monitorTypeBitFlags); // Prior to V13, we used an Int32.
            writer.Write(_notificationTypeId);
            writer.Write(_threshold);
            writer.Write(_thresholdPercentage);
            writer.Write(_thresholdUsesOrOperator);
            writer.Write(_reportPriorityId);
            writer.Write(_thresholdReportTimeIntervalCount);
            writer.Write(_historicalReportTimeIntervalCount);
            writer.Write(_triggerOperatorTypeId);
            // A null range bound is stored as 0.0f. From version 3 the presence flags written
            // further down let Read turn it back into null.
            writer.Write(_triggerRangeStart ?? 0.0f);
            writer.Write(_triggerRangeEnd ?? 0.0f);
            BinaryFileUtility.WriteVarString1(writer, _triggerRegexMatch);
            writer.Write(_reminderFreqMinutesWarning);
            writer.Write(_reminderFreqMinutesCritical);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            {
                // Read takes this count as a single byte, and the ids follow in list order as
                // Int32 values.
                var c = CountNotificationGroupIds;
                writer.Write(c);
                if (0 < c)
                {
                    for (byte i = 0; i < c; i++)
                    {
                        writer.Write(_listNotificationGroupIds[i]);
                    }
                }
            }

            // ADD LATER VERSIONS HERE.
            if (2 < v)
            {
                // The presence flags come after the notification list, matching the point where
                // Read restores null bounds.
                var hasValueStart = _triggerRangeStart.HasValue;
                writer.Write(hasValueStart);
                var hasValueEnd = _triggerRangeEnd.HasValue;
                writer.Write(hasValueEnd);
            }
            if (3 < v) writer.Write(_associatedObjectId);
            if (4 < v) writer.Write(_isActive);
            if (5 < v) writer.Write(_alertGroupItemBitFlags);
            if (6 < v) writer.Write(_dataTypeId);
            if (7 < v)
            {
                // Versions 8 to 10 store the modifier through DataTypeModifierByte. From version
                // 11 it is a full float.
                if (10 < v) writer.Write(_dataTypeModifier);
                else writer.Write(DataTypeModifierByte); // Yes, erroneously this was a byte.
            }
            if (8 < v) writer.Write(_derivativeTypeId);
            if (9 < v)
            {
                writer.Write((byte)_filterType);
                BinaryFileUtility.WriteVarString1(writer, _filterTypeValue);
            }
            if (11 < v)
            {
                BinaryFileUtility.WriteNullable(writer, _syntheticErrorTypeBitFlags);
                BinaryFileUtility.WriteNullable(writer, _triggerConsecutiveRuns);
            }
            if (14 < v)
            {
                // The DNS fields exist in the stream only for DnsTrace items, so a reader must
                // know the alert type before this point. The filter list and the fields after it
                // at version 17 and above are written for every type.
                if (AvailableAlertType.DnsTrace == (AvailableAlertType)_alertTypeId)
                {
                    BinaryFileUtility.WriteNullable(writer, _dnsRecordTypeId);
                    BinaryFileUtility.WriteNullable(writer, _dnsTtl);

                    if (15 < v)
                    {
                        BinaryFileUtility.WriteVarString1(writer, _dnsNameFilter);
                    }
                }
                if (16 < v)
                {
                    // The filter collection goes through WriteCollection1. Read mirrors it with
                    // ReadList1 into _listFilters.
                    BinaryFileUtility.WriteCollection1(writer, _listFilters);
                    if (17 < v)
                    {
                        BinaryFileUtility.WriteNullable(writer, _metricTypeId);
                        BinaryFileUtility.WriteNullable(writer, _scheduleId);
                        // The endpoint notification type is added at version 19. The instructions
                        // are added at version 20 through the VarString2 form, while the other
                        // strings here use VarString1.
                        if (18 < v) writer.Write(_endpointNotificationTypeId);
                        if (19 < v)
                        {
                            BinaryFileUtility.WriteVarString2(writer, _alertInstructions);
                        }
                    }
                }
            }
            // The end-of-record marker closes the binary layout, and Read checks it with
            // ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            // A null test version marks the object as read through the main layout.
            // ReadForSyntheticNodeTest stores its versionTest in that field instead.
            _isReadFromBinary = true;
            _syntheticNodeTestVersion = null;
            // The base record is read before Version is taken, in the same order Write uses.
            base.Read(reader);
            var v = Version;
            if (20 < v)
            {
                // The BSON path returns before ReadEndOfRecord and PostDeserialization, just as
                // Write skips its marker for these versions.
                JsonObject.ReadBson(this, reader, true);
                return;
            }
            _id = reader.ReadInt32();
            _alertGroupId = reader.ReadInt32();
            _alertTypeId = reader.ReadByte();
            _alertSubtypeId = reader.ReadByte();
            _alertTriggerTypeId = reader.ReadByte();
            // The field is reset first so that a reused object read from a version 1 record does
            // not keep an earlier value.
            _nodeThresholdTypeId = 0;
            if (1 < v) _nodeThresholdTypeId = reader.ReadByte();
            _alertTriggerLevelId = reader.ReadByte();
            if (12 < v) _monitorTypeBitFlags = reader.ReadInt64();
            else _monitorTypeBitFlags = reader.ReadInt32();
            _notificationTypeId = reader.ReadByte();
            _threshold = reader.ReadInt64();
            _thresholdPercentage = reader.ReadSingle();
            _thresholdUsesOrOperator = reader.ReadBoolean();
            _reportPriorityId = reader.ReadByte();
            _thresholdReportTimeIntervalCount = reader.ReadInt16();
            _historicalReportTimeIntervalCount = reader.ReadInt16();
            _triggerOperatorTypeId = reader.ReadByte();
            // Both bounds start as read floats. For version 3 and above they become null further
            // down when their presence flag is false. For older records a stored 0.0f stays 0.
            _triggerRangeStart = reader.ReadSingle();
            _triggerRangeEnd = reader.ReadSingle();
            {
                string str = null;
                BinaryFileUtility.ReadVarString1(reader, ref str);
                UpdateTriggerRegexMatch(str, false); // Need to set the default triggers.
            }
            _reminderFreqMinutesWarning = reader.ReadInt16();
            _reminderFreqMinutesCritical = reader.ReadInt16();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            // An existing list is cleared so a reused object does not gather old ids. A new list
            // is created only when the count is positive, so an empty record leaves a missing list
            // null.
            if (null != _listNotificationGroupIds) _listNotificationGroupIds.Clear();
            {
                byte c = reader.ReadByte();
                if (0 < c)
                {
                    if (null == _listNotificationGroupIds) _listNotificationGroupIds = new List<int>(c);
                    for (byte i = 0; i < c; i++)
                    {
                        _listNotificationGroupIds.Add(reader.ReadInt32());
                    }
                }

                ClearLight(); // Better now, after we have all the list items read back in.
            }

            // ADD LATER VERSIONS HERE.
            if (2 < v)
            {
                var hasValue = reader.ReadBoolean(); // start
                if (!hasValue) _triggerRangeStart = null;
                hasValue = reader.ReadBoolean();   // end
                if (!hasValue) _triggerRangeEnd = null;
                if (3 < v) _associatedObjectId = reader.ReadInt32();
                if (4 < v) _isActive = reader.ReadBoolean();
                if (5 < v)
                {
                    // PrepareMatch has to follow this read, because the flags are not known before
                    // it.
                    _alertGroupItemBitFlags = reader.ReadInt32();
                    PrepareMatch(); // Needed now that the flags have been read in.
                }
                if (6 < v) _dataTypeId = reader.ReadByte();
                if (7 < v)
                {
                    if (10 < v) _dataTypeModifier = reader.ReadSingle();
                    else _dataTypeModifier = reader.ReadByte(); // This was saved out as a byte.
                }
                if (8 < v) _derivativeTypeId = reader.ReadByte();
                if (9 < v)
                {
                    _filterType = (AvailableAlertGroupItemFilterType)reader.ReadByte();
                    string s = null;
                    BinaryFileUtility.ReadVarString1(reader, ref s);
                    // The value is assigned through the FilterTypeValue property, not the field,
                    // so its setter runs.
                    FilterTypeValue = s;
                }
                if (11 < v)
                {
                    BinaryFileUtility.ReadNullable(reader, out _syntheticErrorTypeBitFlags);
                    BinaryFileUtility.ReadNullable(reader, out _triggerConsecutiveRuns);
                }
                if (14 < v)
                {
                    // This uses the _alertTypeId read at the start of the record, so the DNS
                    // fields are read only when Write also wrote them.
                    if (AvailableAlertType.DnsTrace == (AvailableAlertType)_alertTypeId)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _dnsRecordTypeId);
                        BinaryFileUtility.ReadNullable(reader, out _dnsTtl);
                        if (15 < v)
                        {
                            BinaryFileUtility.ReadVarString1(reader, ref _dnsNameFilter);
                            // Assigning the field to its own property runs the DnsNameFilter
                            // setter on the value just read.
                            DnsNameFilter = _dnsNameFilter;
                        }
                    }
                    if (16 < v)
                    {
                        // ReadList1 fills _listFilters through ref, the counterpart of
                        // WriteCollection1 in Write.
                        BinaryFileUtility.ReadList1(reader, ref _listFilters);
                        if (17 < v)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _metricTypeId);
                            BinaryFileUtility.ReadNullable(reader, out _scheduleId);
                            if (18 < v) _endpointNotificationTypeId = reader.ReadByte();
                            if (19 < v)
                            {
                                BinaryFileUtility.ReadVarString2(reader, ref _alertInstructions);
                            }
                        }
                    }
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
            // PostDeserialization runs only on the binary path, after the end marker has been
            // checked and all fields are set.
            PostDeserialization();
        }

        /// <summary>
        /// Writes for a synthetic node test, which may have a different version of the object read out.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="versionTest">The version test.</param>
        public void WriteForSyntheticNodeTest(System.IO.BinaryWriter writer, byte versionTest)
        {
            // The version thresholds here follow versionTest and differ from Write's: the subtype
            // widens above 57, the monitor flags above 19, and the filter fields above 15. No base
            // record is written, and the node threshold type is always present.
            writer.Write(_id);
            writer.Write(_alertGroupId);
            writer.Write(_alertTypeId);
            // Above test version 57 the subtype is written in its own type, which
            // ReadForSyntheticNodeTest reads as a UInt16. Older tests keep one byte.
            if (57 < versionTest) writer.Write(_alertSubtypeId);
            else writer.Write((byte)_alertSubtypeId);
            writer.Write(_alertTriggerTypeId);
            writer.Write(_nodeThresholdTypeId);
            writer.Write(_alertTriggerLevelId);
            // Test versions up to 19 store the flags as Int32, which drops any bits above bit 31.
            if (19 < versionTest) writer.Write(_monitorTypeBitFlags);
            else writer.Write((int)_monitorTypeBitFlags); // Prior to V20, we used an Int32.
            writer.Write(_notificationTypeId);
            writer.Write(_threshold);
            writer.Write(_thresholdPercentage);
            writer.Write(_thresholdUsesOrOperator);
            writer.Write(_reportPriorityId);
            writer.Write(_thresholdReportTimeIntervalCount);
            writer.Write(_historicalReportTimeIntervalCount);
            writer.Write(_triggerOperatorTypeId);
            // Null bounds are written as 0.0f, and the presence flags written after the
            // notification list record which bounds were null.
            writer.Write(_triggerRangeStart ?? 0.0f);
            writer.Write(_triggerRangeEnd ?? 0.0f);
            BinaryFileUtility.WriteVarString1(writer, _triggerRegexMatch);
            writer.Write(_reminderFreqMinutesWarning);
            writer.Write(_reminderFreqMinutesCritical);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            {
                // The reader takes this count as one byte, so the list layout is the same as in
                // Write.
                var c = CountNotificationGroupIds;
                writer.Write(c);
                if (0 < c)
                {
                    for (byte i = 0; i < c; i++)
                    {
                        writer.Write(_listNotificationGroupIds[i]);
                    }
                }
            }
            // In this layout the range presence flags and the fields from _associatedObjectId to
            // the modifier are written for every test version, with no version guard.
            writer.Write(_triggerRangeStart.HasValue);
            writer.Write(_triggerRangeEnd.HasValue);
            writer.Write(_associatedObjectId);
            writer.Write(_isActive);
            writer.Write(_alertGroupItemBitFlags);
            writer.Write(_dataTypeId);
            // The modifier is always written through DataTypeModifierByte here, whatever
            // versionTest is, and ReadForSyntheticNodeTest reads it back as one byte.
            writer.Write(DataTypeModifierByte);
            if (15 < versionTest)
            {
                writer.Write((byte)_filterType);
                BinaryFileUtility.WriteVarString1(writer, _filterTypeValue);

                if (18 < versionTest)
                {
                    BinaryFileUtility.WriteNullable(writer, _syntheticErrorTypeBitFlags);
                    BinaryFileUtility.WriteNullable(writer, _triggerConsecutiveRuns);

                    if (22 < versionTest)
                    {
                        // The DNS fields are written only for DnsTrace items from test version 23.
                        // The name filter is added from 25.
                        if (AvailableAlertType.DnsTrace == (AvailableAlertType)_alertTypeId)
                        {
                            BinaryFileUtility.WriteNullable(writer, _dnsRecordTypeId);
                            BinaryFileUtility.WriteNullable(writer, _dnsTtl);

                            if (24 < versionTest)
                            {
                                BinaryFileUtility.WriteVarString1(writer, _dnsNameFilter);

                                // The metric id sits inside the DnsTrace branch, so it is written
                                // only for DNS trace items above test version 25. The reader nests
                                // it the same way.
                                if (25 < versionTest)
                                {
                                    BinaryFileUtility.WriteNullable(writer, _metricTypeId);
                                }
                            }
                        }
                    }
                }
            }
            // This layout ends with the end-of-record marker. It has no filter list, schedule,
            // endpoint notification type or instructions.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads for the synthetic node test.  Could be a different version than the core object (which allows us to upgrade it in place).
        /// Similar to WriteForSyntheticNodeTest.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="versionTest">The version test.</param>
        public void ReadForSyntheticNodeTest(System.IO.BinaryReader reader, byte versionTest)
        {
            // The test version is stored so the object keeps the layout version it was read with.
            // Unlike Read, no base record is read first.
            _isReadFromBinary = true;
            _syntheticNodeTestVersion = versionTest;
            _id = reader.ReadInt32();
            _alertGroupId = reader.ReadInt32();
            _alertTypeId = reader.ReadByte();
            // Above test version 57 the subtype takes two bytes; older tests stored one.
            if (57 < versionTest) _alertSubtypeId = reader.ReadUInt16();
            else _alertSubtypeId = reader.ReadByte();
            _alertTriggerTypeId = reader.ReadByte();
            _nodeThresholdTypeId = reader.ReadByte();
            _alertTriggerLevelId = reader.ReadByte();
            // From test version 20 the flags take eight bytes; earlier tests read an Int32, which
            // is widened to fit the field.
            if (19 < versionTest) _monitorTypeBitFlags = reader.ReadInt64();
            else _monitorTypeBitFlags = reader.ReadInt32();
            _notificationTypeId = reader.ReadByte();
            _threshold = reader.ReadInt64();
            _thresholdPercentage = reader.ReadSingle();
            _thresholdUsesOrOperator = reader.ReadBoolean();
            _reportPriorityId = reader.ReadByte();
            _thresholdReportTimeIntervalCount = reader.ReadInt16();
            _historicalReportTimeIntervalCount = reader.ReadInt16();
            _triggerOperatorTypeId = reader.ReadByte();
            _triggerRangeStart = reader.ReadSingle();
            _triggerRangeEnd = reader.ReadSingle();
            {
                string str = null;
                BinaryFileUtility.ReadVarString1(reader, ref str);
                UpdateTriggerRegexMatch(str, false); // Need to set the default triggers.
            }
            _reminderFreqMinutesWarning = reader.ReadInt16();
            _reminderFreqMinutesCritical = reader.ReadInt16();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            // As in Read, old ids are cleared and a list is created only for a positive count.
            if (null != _listNotificationGroupIds) _listNotificationGroupIds.Clear();
            {
                byte c = reader.ReadByte();
                if (0 < c)
                {
                    if (null == _listNotificationGroupIds) _listNotificationGroupIds = new List<int>(c);
                    for (byte i = 0; i < c; i++)
                    {
                        _listNotificationGroupIds.Add(reader.ReadInt32());
                    }
                }

                ClearLight(); // Need to do this after we have all the list items read back in.
            }
            {
                // The presence flags are always present in this layout. A false flag turns the
                // matching 0.0f bound back into null.
                var hasValue = reader.ReadBoolean(); // start
                if (!hasValue) _triggerRangeStart = null;
                hasValue = reader.ReadBoolean();   // end
                if (!hasValue) _triggerRangeEnd = null;
            }
            _associatedObjectId = reader.ReadInt32();
            _isActive = reader.ReadBoolean();
            // The flags are read unconditionally here, so PrepareMatch always runs at this point.
            _alertGroupItemBitFlags = reader.ReadInt32();
            PrepareMatch(); // Needed now that the flags have been read in.
            _dataTypeId = reader.ReadByte();
            _dataTypeModifier = reader.ReadByte(); // This was saved out as a byte.
            // The nesting matches WriteForSyntheticNodeTest: filter fields above 15, synthetic
            // error flags and consecutive runs above 18, DNS fields above 22 and only for DnsTrace
            // items, then the name filter above 24 and the metric id above 25.
            if (15 < versionTest)
            {
                _filterType = (AvailableAlertGroupItemFilterType)reader.ReadByte();
                string s = null;
                BinaryFileUtility.ReadVarString1(reader, ref s);
                FilterTypeValue = s;

                if (18 < versionTest)
                {
                    BinaryFileUtility.ReadNullable(reader, out _syntheticErrorTypeBitFlags);
                    BinaryFileUtility.ReadNullable(reader, out _triggerConsecutiveRuns);

                    if (22 < versionTest)
                    {
                        if (AvailableAlertType.DnsTrace == (AvailableAlertType)_alertTypeId)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _dnsRecordTypeId);
                            BinaryFileUtility.ReadNullable(reader, out _dnsTtl);
                            if (24 < versionTest)
                            {
                                BinaryFileUtility.ReadVarString1(reader, ref _dnsNameFilter);
                                // Assigning the field to its own property runs the DnsNameFilter
                                // setter on the value just read.
                                DnsNameFilter = _dnsNameFilter;

                                if (25 < versionTest)
                                {
                                    BinaryFileUtility.ReadNullable(reader, out _metricTypeId);
                                }
                            }
                        }
                    }
                }
            }
            // The end marker is checked. Unlike Read, this method does not call
            // PostDeserialization afterwards.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion Methods
    }
}
