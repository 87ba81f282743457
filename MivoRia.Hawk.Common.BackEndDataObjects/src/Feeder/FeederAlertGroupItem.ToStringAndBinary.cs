/*
 * Turns an alert group item into a one-line text summary, and writes or reads it in two binary
 * layouts. Write and Read handle the standard record. After the base class record, they use the
 * Version property to choose the layout. Above 20 they hand the whole object to BSON, and
 * otherwise they walk a fixed prefix followed by a chain of nested version checks.
 * WriteForSyntheticNodeTest and ReadForSyntheticNodeTest use a separate layout keyed only by the
 * caller's versionTest byte. Each writer must emit fields in exactly the order its paired reader
 * consumes them, with the same version thresholds and the same alert-type condition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder DO for a alert group item definition.
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    [SuppressMessage("ReSharper", "DoNotShadowScopeProperty")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
    [SuppressMessage("ReSharper", "DeconstructIntoUsingDeclaration")]
    [SuppressMessage("ReSharper", "ReplaceSubstringWithRangeIndexer")]
    [SuppressMessage("ReSharper", "RedundantUsingDirective")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
    [SuppressMessage("ReSharper", "ConstantNullCoalescingCondition")]
    [SuppressMessage("ReSharper", "RedundantCast")]
    [SuppressMessage("ReSharper", "SwitchStatementMissingSomeEnumCasesNoDefault")]
    [SuppressMessage("ReSharper", "UseRangeOperator")]
    public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IIsActive, IEquatable<FeederAlertGroupItem>
    {
        /// <summary>
        /// Builds a comma-separated summary. The leading block of twelve fields is always printed,
        /// and the trigger operator is also always present. The remaining parts are added only when
        /// they are set, positive, or relevant to the alert type. A typical result starts like
        /// "id=5, group=2, type=DnsError, …", followed by optional parts such as ", dns_ttl=300".
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Raw byte ids are cast to their enum types so names are printed. An id with no
            // matching enum member prints as its number. Monitor flags use lowercase hex, so 255
            // prints "ff". The thresh_pct format f2 turns 12.5 into "12.50", and the or-operator
            // flag prints as "y" or "n".
            sb.AppendFormat(
                CultureInfo.InvariantCulture,
                "id={0}, group={1}, type={2}, sub_type={3}, trig_type={4}, level_type={5}, monitor_flags={6}, notify_type={7}, end_notify_type={8}, thresh={9}, thresh_pct={10:f2}, thresh_or={11}",
                _id,
                _alertGroupId,
                (AvailableAlertType) _alertTypeId,
                (AvailableAlertSubtype) _alertSubtypeId,
                (AvailableAlertTriggerType) _alertTriggerTypeId,
                (AvailableAlertTriggerLevel) _alertTriggerLevelId,
                _monitorTypeBitFlags.ToString("x", CultureInfo.InvariantCulture),
                (AvailableNotificationType) _notificationTypeId,
                (AvailableNotificationType) _endpointNotificationTypeId,
                _threshold,
                _thresholdPercentage,
                _thresholdUsesOrOperator ? "y" : "n");

            // This String.Format call passes no culture, so the current culture formats it, unlike
            // the AppendFormat calls that pass InvariantCulture.
            if (ThresholdCritical > 0)
            {
                sb.Append(String.Format(", thresh_crit={0}", ThresholdCritical));
            }

            if (0 < ThresholdSeverity)
            {
                sb.Append(String.Format(", outageScore >= {0}", ThresholdSeverity));
            }

            // Associated object.
            if (0 < _associatedObjectId || _alertTypeId == (Byte) AvailableAlertType.Zone)
            {
                // Printed whenever the id is positive, and also for Zone alerts even when the id
                // is zero or negative.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", assoc_obj_id={0}",
                    _associatedObjectId);
            }

            // The DNS details appear only for DnsError alerts. This is the same type check that
            // decides whether the binary layouts carry the DNS fields.
            if (_alertTypeId == (Byte) AvailableAlertType.DnsError)
            {
                // The DnsRecordTypeBitFlags property is read once into a local, so the check and
                // the formatting use the same value.
                Int64 dnsRecordTypeBitFlags = DnsRecordTypeBitFlags;
                if (0 < dnsRecordTypeBitFlags)
                {
                    sb.Append(
                        ", dns_record=" +
                        EnumerationUtility.GetBitFlagsString<AvailableDnsTraceTypeBitFlags>(dnsRecordTypeBitFlags, false, true));
                }

                // The TTL is printed only when it has a value. A TTL of zero is still printed,
                // unlike the positive-only checks elsewhere.
                if (_dnsTtl != null)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        ", dns_ttl={0}",
                        _dnsTtl.Value);
                }

                if (!String.IsNullOrEmpty(_dnsNameFilter))
                {
                    sb.Append(String.Format(CultureInfo.InvariantCulture, ", dns_nameValue={0}", _dnsNameFilter));
                }
            }

            // Common code being treated as page failure, if applicable.
            if (DoTreatAsPageFailure)
            {
                sb.Append(", treat_as_page_failure");
            }

            // Node threshold type.
            if (0 < _nodeThresholdTypeId)
            {
                // The node threshold type is printed only for positive ids, so a zero id (the
                // default Read assigns to version 1 records) is left out.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", node_thresh_type={0}",
                    (AvailableNodeThresholdType) _nodeThresholdTypeId);
            }

            if (0 < _thresholdReportTimeIntervalCount)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", thresh_rpt_intrvl_count={0}",
                    _thresholdReportTimeIntervalCount);
            }

            if (0 < ThresholdWarningReportTimeIntervalCount)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", thresh_war_rpt_intrvl_count={0}",
                    ThresholdWarningReportTimeIntervalCount);
            }

            // A null unique-user threshold counts as 0 and is omitted.
            if ((_thresholdUniqueUsers ?? 0) > 0)
            {
                sb.Append(String.Format(", thresh_unq_usrs={0}", _thresholdUniqueUsers));
            }

            if (0 < _historicalReportTimeIntervalCount)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", hist_rpt_intrvl_count={0}",
                    _historicalReportTimeIntervalCount);
            }

            if (0 < HistoricalWarningReportTimeIntervalCount)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", hist_war_rpt_intrvl_count={0}",
                    HistoricalWarningReportTimeIntervalCount);
            }

            // IntervalTypeId is printed as its raw value, not cast to an enum.
            if (IntervalTypeId != null)
            {
                sb.Append(String.Format(", interval_type={0}", IntervalTypeId));
            }

            // Trigger operator.
            sb.AppendFormat(
                CultureInfo.InvariantCulture,
                ", trig_op={0}",
                (AvailableOperatorType) _triggerOperatorTypeId);

            // Trigger range.
            if (_triggerRegexMatch == null)
            {
                // A regex match takes precedence. The range bounds are shown only when there is no
                // regex, and each bound is shown only if it is non-null.
                if (_triggerRangeStart != null)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        ", trig_range_start={0}",
                        _triggerRangeStart);
                }

                if (_triggerRangeEnd != null)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        ", trig_range_end={0}",
                        _triggerRangeEnd);
                }
            }
            else
            {
                // When a regex is set, the range start and end are not printed, even if they hold
                // values.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", trig_regex_match={0}",
                    _triggerRegexMatch);
            }

            // Trigger consecutive runs.
            if (DoCheckForConsecutivity && (_triggerConsecutiveRuns ?? 0) > 0)
            {
                // Both conditions must hold. Consecutive runs of 3 with DoCheckForConsecutivity
                // false print nothing.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", trig_consec={0}",
                    _triggerConsecutiveRuns.Value);
            }

            // A null value counts as 0, so nothing prints. The flags are rendered as member names
            // through EnumerationUtility.
            if ((_syntheticErrorTypeBitFlags ?? 0) > 0)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", synth_error_types={0}",
                    EnumerationUtility.GetBitFlagsString<AvailableSyntheticErrorTypeFlags>(
                        _syntheticErrorTypeBitFlags.Value,
                        false,
                        true));
            }

            if (_reminderFreqMinutesWarning > 0)
            {
                // Reminder frequencies are printed only when positive, so 0 or a negative value is
                // omitted.
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", rem_freq_min_warn={0}",
                    _reminderFreqMinutesWarning);
            }

            if (_reminderFreqMinutesCritical > 0)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", rem_freq_min_crit={0}",
                    _reminderFreqMinutesCritical);
            }

            // Data type, if not the standard DataType.EventCount type.
            if (_dataTypeId != (Byte) AvailablePartitionTestReportMetricDataType.EventCount)
            {
                // EventCount is the default data type and is left out. Any other type is named.
                // For ErrorClassificationZScore the modifier follows with three decimals, so 1.5
                // prints as "1.500".
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", data_type={0}",
                    (AvailablePartitionTestReportMetricDataType) _dataTypeId);

                // Data type modifier.
                if (_dataTypeId == (Byte) AvailablePartitionTestReportMetricDataType.ErrorClassificationZScore)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        ", data_type_modifier={0:f3}",
                        this._dataTypeModifier);
                }
            }

            // Derivative type.
            if (_derivativeTypeId > 0)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", derivative_type={0}",
                    (AvailablePartitionTestReportMetricDerivativeType) _derivativeTypeId);
            }

            // Filter type
            if (HasFilterTypeMatch)
            {
                // Printed under the label step_type. For every filter type except http_status the
                // value is quoted after it, so a value of abc gives ", step_type=<type>
                // (value='abc')".
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", step_type={0}{1}",
                    _filterType,
                    _filterType != AvailableAlertGroupItemFilterType.http_status
                        ? (" (value='" + _filterTypeValue + "')")
                        : String.Empty);
            }

            // Dimension type.
            if (0 < _dimensionTypeId)
            {
                // The dimension id is printed as a raw number, without an enum cast or invariant
                // culture.
                sb.Append(String.Format(", dimension={0}", _dimensionTypeId));
            }

            if (_metricTypeId != null)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", metric={0}",
                    (AvailablePartitionTestReportMetricType) _metricTypeId.Value);
            }

            if (_scheduleId != null)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", sched_id={0}",
                    _scheduleId.Value);
            }

            // Report type.
            if (_reportTypeId != null)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    ", report_type={0}",
                    (AvailablePartitionTestReportType) _reportTypeId.Value);
            }

            // Insight point.
            if (!String.IsNullOrEmpty(_insightIndicatorKey))
            {
                sb.Append(", insight_indicator_key=" + _insightIndicatorKey);
            }

            // Insight tracepoint.
            if (_insightTracepointId != null)
            {
                // A tracepoint id, when present, takes precedence, and the key is printed only
                // when the id is null.
                sb.Append(String.Format(", insight_tracepoint_id={0}", _insightTracepointId.Value));
            }
            else if (!String.IsNullOrEmpty(_insightTracepointKey))
            {
                sb.Append(", insight_tracepoint_key=" + _insightTracepointKey);
            }

            if (DisplayTestTypeBitFlags > 0)
            {
                // The DisplayTestTypeBitFlags call passes true as its second argument, while the
                // DNS and synthetic error flags pass false there.
                sb.Append(
                    ", display_test_type_flags=" +
                    EnumerationUtility.GetBitFlagsString<AvailableDisplayLevelTestTypes>(
                        DisplayTestTypeBitFlags,
                        true,
                        true));
            }

            if (ThresholdNodeToNodeCorrelation > 0)
            {
                sb.Append(String.Format(", threshold_node_to_node_correlation={0}", ThresholdNodeToNodeCorrelation));
            }

            if (AnalyticsMetricTypeId != null)
            {
                sb.Append(String.Format(", analytics_metric_type_id={0}", AnalyticsMetricTypeId.Value));
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Writes the base record first and then this item's fields. For versions 1–20 the layout
        /// is the fixed prefix plus one nested block per later version, so a record of version N
        /// contains exactly the fields added up to N. The order here must match Read one-for-one.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version is taken after base.Write and cached, so every threshold below compares
            // against the same value.
            Byte version = Version;

            // Use the BSON writer.
            if (version > 20)
            {
                // Above version 20, the whole object goes through BSON. The method returns before
                // the end-of-record marker, which matches Read returning before ReadEndOfRecord.
                JsonObject.WriteBson(this, writer, true, (Byte) 4);
                return;
            }

            writer.Write(_id);
            writer.Write(_alertGroupId);
            writer.Write(_alertTypeId);
            // The subtype is cast to Byte in this layout. Read reads one byte back, so only the
            // low byte of a wider subtype value survives.
            writer.Write((Byte) _alertSubtypeId);
            writer.Write(_alertTriggerTypeId);

            if (version > 1)
            {
                // The node threshold type byte exists only from version 2. Read leaves it at 0 for
                // version 1.
                writer.Write(_nodeThresholdTypeId);
            }

            writer.Write(_alertTriggerLevelId);

            // Monitor flags take 8 bytes once the version exceeds
            // DerivativeTrendShiftHistoricalWindowDefault, and 4 bytes otherwise. Read compares
            // against the same constant, so both sides agree on the width. The Int32 cast keeps
            // only the low 32 bits.
            if (version > DerivativeTrendShiftHistoricalWindowDefault)
            {
                writer.Write(_monitorTypeBitFlags);
            }
            else
            {
                writer.Write((Int32) _monitorTypeBitFlags);
            }

            writer.Write(_notificationTypeId);

            writer.Write(_threshold);
            writer.Write(_thresholdPercentage);
            writer.Write(_thresholdUsesOrOperator);

            writer.Write(_reportPriorityId);

            writer.Write(_thresholdReportTimeIntervalCount);

            writer.Write(_historicalReportTimeIntervalCount);

            writer.Write(_triggerOperatorTypeId);

            // A null bound is written as 0.0f. From version 3 on, the presence flags written
            // further down let Read restore the null. In versions 1–2 a null bound comes back as
            // 0.
            writer.Write(_triggerRangeStart ?? 0.0f);

            writer.Write(_triggerRangeEnd ?? 0.0f);

            // The regex string is written with WriteVarString1. Read pairs it with ReadVarString1
            // at the same position.
            BinaryFileUtility.WriteVarString1(writer, _triggerRegexMatch);

            writer.Write(_reminderFreqMinutesWarning);
            writer.Write(_reminderFreqMinutesCritical);

            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            // aka vlist
            Byte countAssetNotificationGroups = CountNotificationGroupIds;
            // The count is a single byte, so this layout can carry at most 255 notification group
            // ids. Each id follows as an Int32.
            writer.Write(countAssetNotificationGroups);
            if (0 < countAssetNotificationGroups)
            {
                for (Byte i = 0; i < countAssetNotificationGroups; i++)
                {
                    writer.Write(_listNotificationGroupIds[i]);
                }
            }

            // Latest version.
            if (version > 2)
            {
                // Presence flags for the two range floats, whose values were already written as
                // 0.0f when null. Read uses these to set the bounds back to null.
                writer.Write(_triggerRangeStart != null);
                writer.Write(_triggerRangeEnd != null);

                if (version > 3)
                {
                    writer.Write(_associatedObjectId);

                    if (version > 4)
                    {
                        writer.Write(_isActive);

                        if (version > 5)
                        {
                            // The item bit flags come right before the point where Read calls
                            // PrepareMatch. Anything added here must keep that position.
                            writer.Write(_alertGroupItemBitFlags);

                            // Version 7 addition
                            if (version > 6)
                            {
                                writer.Write(_dataTypeId);

                                // Added in v8.
                                if (version > 7)
                                {
                                    // Prior to version 11, the data type modifier is a byte.
                                    if (version >= 11)
                                    {
                                        // From version 11 the modifier is a full float. Versions
                                        // 8–10 store DataTypeModifierByte, a single byte, and Read
                                        // widens it back to a float.
                                        writer.Write(_dataTypeModifier);
                                    }
                                    else
                                    {
                                        writer.Write(this.DataTypeModifierByte);
                                    }

                                    // Added in Version 9
                                    if (version > 8)
                                    {
                                        writer.Write(this._derivativeTypeId);

                                        // Added in Version 10
                                        if (version > 9)
                                        {
                                            // The filter type enum is stored as one byte, followed
                                            // by its value string.
                                            writer.Write((Byte) this._filterType);
                                            BinaryFileUtility.WriteVarString1(writer, this._filterTypeValue);

                                            // Added in version 12.
                                            if (version > 11)
                                            {
                                                // Written with WriteNullable, and Read uses
                                                // ReadNullable at the same position.
                                                BinaryFileUtility.WriteNullable(writer, this._syntheticErrorTypeBitFlags);
                                                BinaryFileUtility.WriteNullable(writer, this._triggerConsecutiveRuns);

                                                // Added in version 15.
                                                if (version > 14)
                                                {
                                                    // The DNS fields are written only for DnsError
                                                    // items. Read tests the same _alertTypeId, which it
                                                    // has already read from the prefix, so both sides
                                                    // skip the block for other alert types.
                                                    if (_alertTypeId == (Byte) AvailableAlertType.DnsError)
                                                    {
                                                        BinaryFileUtility.WriteNullable(writer, _dnsRecordTypeId);
                                                        BinaryFileUtility.WriteNullable(writer, _dnsTtl);

                                                        // Added in version 16
                                                        if (version > 15)
                                                        {
                                                            BinaryFileUtility.WriteVarString1(writer, _dnsNameFilter);
                                                        }
                                                    }

                                                    // Added in Version 17.
                                                    if (version > 16)
                                                    {
                                                        // The filter list is written with WriteCollection1,
                                                        // and Read uses ReadList1 at the same position.
                                                        BinaryFileUtility.WriteCollection1(writer, _listFilters);

                                                        // Added in Version 18.
                                                        if (version > 17)
                                                        {
                                                            BinaryFileUtility.WriteNullable(writer, this._metricTypeId);

                                                            BinaryFileUtility.WriteNullable(writer, this._scheduleId);

                                                            // Added in Version 19
                                                            if (version > 18)
                                                            {
                                                                writer.Write(this._endpointNotificationTypeId);

                                                                // Added in Version 20
                                                                if (version > 19)
                                                                {
                                                                    // The instructions use WriteVarString2, a different
                                                                    // helper from the VarString1 strings above, and Read
                                                                    // must use ReadVarString2 at this position.
                                                                    BinaryFileUtility.WriteVarString2(writer, this._alertInstructions);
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

            // The end-of-record marker follows the versioned fields for every version up to 20.
            // Read consumes it with ReadEndOfRecord before PostDeserialization.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors Write. It marks the item as read from binary, clears any synthetic test version,
        /// and then reads the base record. After that it fills fields in Write's order, resets
        /// values that older versions lack, and calls ClearLight, PrepareMatch and
        /// PostDeserialization at fixed points.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadFromBinary = true;
            // Set to null because this record is not in the synthetic node test layout.
            // ReadForSyntheticNodeTest stores its versionTest here instead.
            _syntheticNodeTestVersion = null;

            base.Read(reader);

            // Version is read after base.Read, so it reflects the record being read rather than
            // any earlier state of the object.
            Byte version = Version;

            // Use the JSON reader.
            if (version > 20)
            {
                // The BSON path returns at once, so neither ReadEndOfRecord nor
                // PostDeserialization runs here.
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();
            _alertGroupId = reader.ReadInt32();
            _alertTypeId = reader.ReadByte();
            _alertSubtypeId = reader.ReadByte();
            _alertTriggerTypeId = reader.ReadByte();

            // Reset first so that a version 1 record, which has no node threshold byte, leaves 0
            // here rather than a value from an earlier read into the same object.
            this._nodeThresholdTypeId = (Byte) 0x00;

            if (version > 1)
            {
                _nodeThresholdTypeId = reader.ReadByte();
            }

            _alertTriggerLevelId = reader.ReadByte();

            if (version > DerivativeTrendShiftHistoricalWindowDefault)
            {
                _monitorTypeBitFlags = reader.ReadInt64();
            }
            else
            {
                // The 4-byte value is widened to Int64 with sign extension, so a negative Int32
                // stays negative.
                _monitorTypeBitFlags = reader.ReadInt32();
            }

            _notificationTypeId = reader.ReadByte();

            _threshold = reader.ReadInt64();
            _thresholdPercentage = reader.ReadSingle();
            _thresholdUsesOrOperator = reader.ReadBoolean();

            _reportPriorityId = reader.ReadByte();

            this._thresholdReportTimeIntervalCount = reader.ReadInt16();
            this._historicalReportTimeIntervalCount = reader.ReadInt16();

            this._triggerOperatorTypeId = reader.ReadByte();
            // The raw floats are stored as non-null values. Only the version 3 presence flags
            // below turn them back into nulls.
            this._triggerRangeStart = reader.ReadSingle();
            this._triggerRangeEnd = reader.ReadSingle();
            String regexMatch = null;
            BinaryFileUtility.ReadVarString1(reader, ref regexMatch);
            // The regex is applied through UpdateTriggerRegexMatch with false rather than assigned
            // to the field directly.
            this.UpdateTriggerRegexMatch(regexMatch, false);

            this._reminderFreqMinutesWarning = reader.ReadInt16();
            this._reminderFreqMinutesCritical = reader.ReadInt16();

            BinaryFileUtility.ReadDateTime(reader, ref this._changeDate);

            if (_listNotificationGroupIds != null)
            {
                // Clearing an existing list keeps ids from an earlier read of the same object from
                // piling up.
                _listNotificationGroupIds.Clear();
            }

            // With a count of zero, the list stays as it was after clearing: empty, or null if it
            // was never created.
            Byte countAssetNotificationGroups = reader.ReadByte();
            if (countAssetNotificationGroups > 0)
            {
                // aka vlist
                if (_listNotificationGroupIds == null)
                {
                    // The list is created only when needed, and sized to the count read.
                    _listNotificationGroupIds = new List<Int32>(countAssetNotificationGroups);
                }

                for (Byte i = 0; i < countAssetNotificationGroups; i++)
                {
                    _listNotificationGroupIds.Add(reader.ReadInt32());
                }
            }

            // ClearLight runs after the fixed prefix and before any versioned fields are read.
            this.ClearLight();

            // Latest version.
            if (version > 2)
            {
                Boolean flag;
                // Each flag says whether Write had a non-null bound. A false flag drops the 0.0f
                // read earlier back to null.
                flag = reader.ReadBoolean();
                if (!flag)
                {
                    _triggerRangeStart = null;
                }

                flag = reader.ReadBoolean();
                if (!flag)
                {
                    _triggerRangeEnd = null;
                }

                if (version > 3)
                {
                    _associatedObjectId = reader.ReadInt32();

                    if (version > 4)
                    {
                        _isActive = reader.ReadBoolean();

                        if (version > 5)
                        {
                            _alertGroupItemBitFlags = reader.ReadInt32();

                            // most important to do
                            this.PrepareMatch();

                            // Version 7 addition
                            if (version > 6)
                            {
                                // Version 7 adds the data type id. For older records the field is
                                // not set here.
                                _dataTypeId = reader.ReadByte();

                                // Version 8 addition
                                if (version > 7)
                                {
                                    // Prior to version 11, the data type modifier is a byte.
                                    if (version >= 11)
                                    {
                                        _dataTypeModifier = reader.ReadSingle();
                                    }
                                    else
                                    {
                                        // Versions 8–10 store the modifier as a byte, which is
                                        // widened to a float here.
                                        _dataTypeModifier = reader.ReadByte();
                                    }

                                    // Version 9 addition
                                    if (version > 8)
                                    {
                                        _derivativeTypeId = reader.ReadByte();

                                        // Version 10 addition
                                        if (version > 9)
                                        {
                                            this._filterType = (AvailableAlertGroupItemFilterType) reader.ReadByte();
                                            String filterTypeValue = null;
                                            BinaryFileUtility.ReadVarString1(reader, ref filterTypeValue);
                                            // The filter value is assigned through the
                                            // FilterTypeValue property rather than the field, so
                                            // the property's setter handles it.
                                            this.FilterTypeValue = filterTypeValue;

                                            // Version 12 addition
                                            if (version > 11)
                                            {
                                                BinaryFileUtility.ReadNullable(reader, out this._syntheticErrorTypeBitFlags);
                                                BinaryFileUtility.ReadNullable(reader, out this._triggerConsecutiveRuns);

                                                // Version 15 addition
                                                if (version > 14)
                                                {
                                                    // The DNS block is read only for DnsError items,
                                                    // using the alert type read from the prefix, as in
                                                    // Write.
                                                    if (_alertTypeId == (Byte) AvailableAlertType.DnsError)
                                                    {
                                                        BinaryFileUtility.ReadNullable(reader, out _dnsRecordTypeId);
                                                        BinaryFileUtility.ReadNullable(reader, out _dnsTtl);

                                                        // Version 16 addition
                                                        if (version > 15)
                                                        {
                                                            BinaryFileUtility.ReadVarString1(reader, ref this._dnsNameFilter);
                                                            // The string is first read into the field. It is
                                                            // then assigned back through the DnsNameFilter
                                                            // property so the setter processes the value.
                                                            this.DnsNameFilter = this._dnsNameFilter;
                                                        }
                                                    }

                                                    // Version 17 addition
                                                    if (version > 16)
                                                    {
                                                        // ReadList1 takes the field by ref.
                                                        BinaryFileUtility.ReadList1(reader, ref this._listFilters);

                                                        // Version 18 addition
                                                        if (version > 17)
                                                        {
                                                            BinaryFileUtility.ReadNullable(reader, out this._metricTypeId);

                                                            BinaryFileUtility.ReadNullable(reader, out this._scheduleId);

                                                            // Version 19 addition
                                                            if (version > 18)
                                                            {
                                                                this._endpointNotificationTypeId = reader.ReadByte();

                                                                // Added in Version 20
                                                                if (version > 19)
                                                                {
                                                                    // ReadVarString2 pairs with WriteVarString2 in
                                                                    // Write.
                                                                    BinaryFileUtility.ReadVarString2(reader, ref this._alertInstructions);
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

            // Consumes the marker written by WriteEndOfRecord, and only then calls
            // PostDeserialization.
            BinaryFileUtility.ReadEndOfRecord(reader);

            // A bit of house cleaning to do here.
            this.PostDeserialization();
        }

        /// <summary>
        /// Writes the synthetic node test layout, which has no base record and no BSON branch. It
        /// is gated by versionTest with its own thresholds: subtype width above 57, monitor flag
        /// width above 19, filter fields above 15, synthetic error fields above 18, DNS fields
        /// above 22, DNS name filter above 24, metric type above 25. Derivative type, filters list,
        /// schedule id, endpoint notification type and instructions are not part of this layout.
        /// </summary>
        public void WriteForSyntheticNodeTest(BinaryWriter writer, Byte versionTest)
        {
            writer.Write(_id);
            writer.Write(_alertGroupId);
            writer.Write(_alertTypeId);

            // Version 58 changes.
            if (versionTest > 57)
            {
                // For versionTest above 57 the subtype is written uncast. ReadForSyntheticNodeTest
                // reads it as UInt16 in that case, so the field's type must keep this overload two
                // bytes wide.
                writer.Write(_alertSubtypeId);
            }
            else
            {
                writer.Write((Byte) this._alertSubtypeId);
            }

            writer.Write(this._alertTriggerTypeId);

            // The node threshold type is always written here, unlike the standard layout, which
            // starts writing it at version 2.
            writer.Write(this._nodeThresholdTypeId);

            writer.Write(_alertTriggerLevelId);

            // Here the monitor flags width is decided by versionTest above 19, not by the constant
            // used in Write.
            if (versionTest > 19)
            {
                writer.Write(_monitorTypeBitFlags);
            }
            else
            {
                writer.Write((Int32) _monitorTypeBitFlags);
            }

            writer.Write(this._notificationTypeId);
            writer.Write(this._threshold);
            writer.Write(this._thresholdPercentage);
            writer.Write(this._thresholdUsesOrOperator);

            writer.Write(_reportPriorityId);

            writer.Write(_thresholdReportTimeIntervalCount);

            writer.Write(_historicalReportTimeIntervalCount);

            writer.Write(_triggerOperatorTypeId);

            // Point trigger range.
            writer.Write(_triggerRangeStart ?? 0.0f);
            writer.Write(_triggerRangeEnd ?? 0.0f);
            BinaryFileUtility.WriteVarString1(writer, _triggerRegexMatch);

            writer.Write(_reminderFreqMinutesWarning);
            writer.Write(_reminderFreqMinutesCritical);

            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            // aka vlist
            Byte countAssetNotificationGroups = this.CountNotificationGroupIds;
            // The notification group count is one byte, as in Write, so at most 255 ids.
            writer.Write(countAssetNotificationGroups);
            if (0 < countAssetNotificationGroups)
            {
                for (Byte i = 0; i < countAssetNotificationGroups; i++)
                {
                    writer.Write(_listNotificationGroupIds[i]);
                }
            }

            // The presence flags, associated object, active state, bit flags and data type are
            // always written in this layout, in the same order as the nested blocks of the
            // standard layout.
            writer.Write(_triggerRangeStart != null);
            writer.Write(_triggerRangeEnd != null);

            writer.Write(_associatedObjectId);
            writer.Write(_isActive);

            writer.Write(_alertGroupItemBitFlags);

            writer.Write(_dataTypeId);

            // The data type modifier is written as a byte.
            writer.Write(this.DataTypeModifierByte);

            if (versionTest > 15)
            {
                writer.Write((Byte) this._filterType);
                BinaryFileUtility.WriteVarString1(writer, this._filterTypeValue);

                if (versionTest > 18)
                {
                    BinaryFileUtility.WriteNullable(writer, this._syntheticErrorTypeBitFlags);
                    BinaryFileUtility.WriteNullable(writer, this._triggerConsecutiveRuns);

                    if (versionTest > 22)
                    {
                        // DNS fields are written only for DnsError items. ReadForSyntheticNodeTest
                        // repeats the same check.
                        if (_alertTypeId == (Byte) AvailableAlertType.DnsError)
                        {
                            BinaryFileUtility.WriteNullable(writer, _dnsRecordTypeId);
                            BinaryFileUtility.WriteNullable(writer, _dnsTtl);

                            if (versionTest > 24)
                            {
                                BinaryFileUtility.WriteVarString1(writer, _dnsNameFilter);

                                if (versionTest > 25)
                                {
                                    // The metric type sits inside the DnsError branch, so in this
                                    // layout only DNS items with versionTest above 25 carry it.
                                    BinaryFileUtility.WriteNullable(writer, this._metricTypeId);
                                }
                            }
                        }
                    }
                }
            }

            // The end-of-record marker closes the record, and ReadForSyntheticNodeTest consumes
            // it.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the layout of WriteForSyntheticNodeTest in the same order with the same
        /// versionTest thresholds. It records the test version in _syntheticNodeTestVersion. Unlike
        /// Read, it reads no base record and does not call PostDeserialization.
        /// </summary>
        public void ReadForSyntheticNodeTest(BinaryReader reader, Byte versionTest)
        {
            _isReadFromBinary = true;
            _syntheticNodeTestVersion = versionTest;

            _id = reader.ReadInt32();
            _alertGroupId = reader.ReadInt32();
            _alertTypeId = reader.ReadByte();

            // Version 58 changes.
            if (versionTest > 57)
            {
                // Above 57 the subtype takes two bytes, and below that one byte. The writer must
                // have used the same versionTest.
                _alertSubtypeId = reader.ReadUInt16();
            }
            else
            {
                _alertSubtypeId = reader.ReadByte();
            }

            _alertTriggerTypeId = reader.ReadByte();

            // Always present in this layout, so no default reset is needed as in Read.
            _nodeThresholdTypeId = reader.ReadByte();

            _alertTriggerLevelId = reader.ReadByte();

            if (versionTest > 19)
            {
                // The 8-byte width applies above versionTest 19. The Int32 branch sign-extends
                // into the Int64 field.
                _monitorTypeBitFlags = reader.ReadInt64();
            }
            else
            {
                _monitorTypeBitFlags = reader.ReadInt32();
            }

            _notificationTypeId = reader.ReadByte();
            _threshold = reader.ReadInt64();
            _thresholdPercentage = reader.ReadSingle();
            _thresholdUsesOrOperator = reader.ReadBoolean();

            _reportPriorityId = reader.ReadByte();

            _thresholdReportTimeIntervalCount = reader.ReadInt16();

            _historicalReportTimeIntervalCount = reader.ReadInt16();

            _triggerOperatorTypeId = reader.ReadByte();
            _triggerRangeStart = reader.ReadSingle();
            // Raw floats are stored here, and the presence flags read after the notification
            // groups set them back to null when needed.
            _triggerRangeEnd = reader.ReadSingle();

            String regexMatch = null;
            BinaryFileUtility.ReadVarString1(reader, ref regexMatch);
            // As in Read, the regex goes through UpdateTriggerRegexMatch with false.
            this.UpdateTriggerRegexMatch(regexMatch, false);

            _reminderFreqMinutesWarning = reader.ReadInt16();
            _reminderFreqMinutesCritical = reader.ReadInt16();

            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            if (_listNotificationGroupIds != null)
            {
                // Clearing before reading prevents ids from an earlier read from accumulating. A
                // zero count leaves the list empty, or null if it never existed.
                _listNotificationGroupIds.Clear();
            }

            Byte countAssetNotificationGroups = reader.ReadByte();
            if (countAssetNotificationGroups > 0)
            {
                // aka vlist
                if (_listNotificationGroupIds == null)
                {
                    _listNotificationGroupIds = new List<Int32>(countAssetNotificationGroups);
                }

                for (Byte i = 0; i < countAssetNotificationGroups; i++)
                {
                    _listNotificationGroupIds.Add(reader.ReadInt32());
                }
            }

            // ClearLight runs at the same point as in Read, after the notification groups and
            // before the flag-driven fields.
            this.ClearLight();

            // A false flag means the writer had a null bound, so the 0.0f read above is replaced
            // with null.
            Boolean flag = reader.ReadBoolean();
            if (!flag)
            {
                _triggerRangeStart = null;
            }

            flag = reader.ReadBoolean();
            if (!flag)
            {
                _triggerRangeEnd = null;
            }

            _associatedObjectId = reader.ReadInt32();
            _isActive = reader.ReadBoolean();

            _alertGroupItemBitFlags = reader.ReadInt32();

            // Most important to do
            this.PrepareMatch();

            _dataTypeId = reader.ReadByte();

            // The data type modifier is read as a byte.
            _dataTypeModifier = reader.ReadByte();

            if (versionTest > 15)
            {
                this._filterType = (AvailableAlertGroupItemFilterType) reader.ReadByte();
                String filterTypeValue = null;
                BinaryFileUtility.ReadVarString1(reader, ref filterTypeValue);
                // The filter value is set through the FilterTypeValue property, as in Read.
                this.FilterTypeValue = filterTypeValue;

                if (versionTest > 18)
                {
                    BinaryFileUtility.ReadNullable(reader, out this._syntheticErrorTypeBitFlags);
                    BinaryFileUtility.ReadNullable(reader, out this._triggerConsecutiveRuns);

                    // Version 23
                    if (versionTest > 22)
                    {
                        // The DNS block is present only for DnsError items, matching the writer's
                        // check on the already-read alert type.
                        if (_alertTypeId == (Byte) AvailableAlertType.DnsError)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _dnsRecordTypeId);
                            BinaryFileUtility.ReadNullable(reader, out _dnsTtl);

                            // Version 25
                            if (versionTest > 24)
                            {
                                BinaryFileUtility.ReadVarString1(reader, ref _dnsNameFilter);
                                // The filter is read into the field and then passed through the
                                // DnsNameFilter property setter.
                                this.DnsNameFilter = _dnsNameFilter;

                                // Version 26
                                if (versionTest > 25)
                                {
                                    // The metric type is read only inside the DnsError branch
                                    // above versionTest 25, mirroring the writer.
                                    BinaryFileUtility.ReadNullable(reader, out this._metricTypeId);
                                }
                            }
                        }
                    }
                }
            }

            // Consumes the marker from WriteEndOfRecord. This method ends here without a
            // PostDeserialization call.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
    }
}
