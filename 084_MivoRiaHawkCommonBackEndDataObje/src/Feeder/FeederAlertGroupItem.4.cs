/*
 * Formats an alert group item as a one-line diagnostic string and moves it to and from binary in
 * two layouts. The general record is keyed by the object's Version, and a compact layout for
 * synthetic node tests is keyed by a caller-supplied test version. Each writer emits fields in a
 * fixed order and its matching reader consumes them in exactly that order, with newer fields
 * nested under rising version checks, so a field added on one side must be added at the same
 * position and under the same condition on the other. General records with Version above 20 skip
 * the hand-written layout and go through the BSON helpers. Both readers record how the object was
 * loaded in _isReadFromBinary and _syntheticNodeTestVersion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using First = MivoRia.Common.Core.IO.BinaryFileUtility;
using First3 = MivoRia.Common.Core.IO.JsonObject;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

/// <summary>
/// Represents an alert configured for an alert group, to alert on conditions in monitor data received from feeders.
/// </summary>
public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator,
	IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IJsonReader, IJsonWriter,
	IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter,
	IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
{
	/// <summary>
	/// Always prints identity, type, trigger, flag, notification and threshold fields, then appends
	/// optional fields only when they are set, positive or relevant to the alert type, so a default
	/// item yields a short string. Byte ids are cast to their enums so names print instead of
	/// numbers.
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new();

		// Monitor flags print as lowercase hex (26 prints as 1a), the percentage with two decimals
		// (12.5 prints as 12.50), and the OR flag as y or n.
		sb.AppendFormat(CultureInfo.InvariantCulture, @"id={0}, group={1}, type={2}, sub_type={3}, trig_type={4}, level_type={5}, monitor_flags={6}, notify_type={7}, end_notify_type={8}, thresh={9}, thresh_pct={10:f2}, thresh_or={11}",
			_id, _alertGroupId, (AvailableAlertType) _alertTypeId, (AvailableAlertSubtype) _alertSubtypeId, (AvailableAlertTriggerType) _alertTriggerTypeId, (AvailableAlertTriggerLevel) _alertTriggerLevelId, _monitorTypeBitFlags.ToString(@"x", CultureInfo.InvariantCulture),
			(AvailableNotificationType) _notificationTypeId, (AvailableNotificationType) _endpointNotificationTypeId, _threshold, _thresholdPercentage, _thresholdUsesOrOperator ? "y" : "n");

		if (0 < ThresholdCritical)
			sb.Append($", thresh_crit={ThresholdCritical}");

		if (0 < ThresholdSeverity)
			sb.Append($", outageScore >= {ThresholdSeverity}");

		// Printed when positive, and for ObjectMonitorQuick alerts even when the id is zero.
		if (0 < _associatedObjectId || AvailableAlertType.ObjectMonitorQuick == (AvailableAlertType) _alertTypeId)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", assoc_obj_id={0}", _associatedObjectId);

		// DNS details appear only for DnsTrace alerts, the same condition the binary layouts use
		// to decide whether these fields are stored.
		if (AvailableAlertType.DnsTrace == (AvailableAlertType) _alertTypeId)
		{
			long bits = DnsRecordTypeBitFlags;
			if (0 < bits)
				sb.Append($", dns_record={bits.GetBitFlagsString<AvailableDnsTraceTypeBitFlags>(false)}");

			if (_dnsTtl.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, @", dns_ttl={0}", _dnsTtl.Value);

			if (!string.IsNullOrEmpty(_dnsNameFilter))
				sb.AppendFormat(CultureInfo.InvariantCulture, @", dns_nameValue={0}", _dnsNameFilter);
		}

		if (DoTreatAsPageFailure)
			sb.Append(@", treat_as_page_failure");

		if (0 < _nodeThresholdTypeId)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", node_thresh_type={0}", (AvailableNodeThresholdType) _nodeThresholdTypeId);

		if (0 < _thresholdReportTimeIntervalCount)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", thresh_rpt_intrvl_count={0}", _thresholdReportTimeIntervalCount);

		if (0 < ThresholdWarningReportTimeIntervalCount)
			sb.AppendFormat(CultureInfo.InvariantCulture, $@", thresh_war_rpt_intrvl_count={ThresholdWarningReportTimeIntervalCount}");

		if (0 < _thresholdUniqueUsers.GetValueOrDefault())
			sb.Append($", thresh_unq_usrs={_thresholdUniqueUsers}");

		if (0 < _historicalReportTimeIntervalCount)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", hist_rpt_intrvl_count={0}", _historicalReportTimeIntervalCount);

		if (0 < HistoricalWarningReportTimeIntervalCount)
			sb.AppendFormat(CultureInfo.InvariantCulture, $@", hist_war_rpt_intrvl_count={HistoricalWarningReportTimeIntervalCount}");

		if (IntervalTypeId.HasValue)
			sb.Append($", interval_type={IntervalTypeId}");

		sb.AppendFormat(CultureInfo.InvariantCulture, @", trig_op={0}", (AvailableOperatorType) _triggerOperatorTypeId);

		// A regex and a numeric range are shown as alternatives: once a regex is present, the
		// range bounds are not printed even if they hold values.
		if (null == _triggerRegexMatch)
		{
			if (_triggerRangeStart.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, @", trig_range_start={0}", _triggerRangeStart);

			if (_triggerRangeEnd.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, @", trig_range_end={0}", _triggerRangeEnd);
		}
		else
		{
			sb.AppendFormat(CultureInfo.InvariantCulture, @", trig_regex_match={0}", _triggerRegexMatch);
		}

		// Consecutive runs show only when the consecutivity check is on and the run count is above
		// zero.
		if (DoCheckForConsecutivity && 0 < _triggerConsecutiveRuns.GetValueOrDefault())
			sb.AppendFormat(CultureInfo.InvariantCulture, @", trig_consec={0}", _triggerConsecutiveRuns.Value);

		if (0 < _syntheticErrorTypeBitFlags.GetValueOrDefault())
			sb.AppendFormat(CultureInfo.InvariantCulture, @", synth_error_types={0}", ((long) _syntheticErrorTypeBitFlags.Value).GetBitFlagsString<AvailableSyntheticErrorTypeFlags>(false));

		if (0 < _reminderFreqMinutesWarning)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", rem_freq_min_warn={0}", _reminderFreqMinutesWarning);

		if (0 < _reminderFreqMinutesCritical)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", rem_freq_min_crit={0}", _reminderFreqMinutesCritical);

		// Milliseconds is left out of the output; any other data type is printed, and the modifier
		// is added, to three decimals, only for ThresholdFloat.
		if (AvailablePartitionTestReportMetricDataType.Milliseconds != (AvailablePartitionTestReportMetricDataType) _dataTypeId)
		{
			sb.AppendFormat(CultureInfo.InvariantCulture, @", data_type={0}", (AvailablePartitionTestReportMetricDataType) _dataTypeId);

			if (AvailablePartitionTestReportMetricDataType.ThresholdFloat == (AvailablePartitionTestReportMetricDataType) _dataTypeId)
				sb.AppendFormat(CultureInfo.InvariantCulture, @", data_type_modifier={0:f3}", _dataTypeModifier);
		}

		if (0 < _derivativeTypeId)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", derivative_type={0}", (AvailablePartitionTestReportMetricDerivativeType) _derivativeTypeId);

		if (HasFilterTypeMatch)
		{
			// For UrlRegex only the type is printed; any other filter type also gets its value,
			// for example " (value='abc')".
			sb.AppendFormat(CultureInfo.InvariantCulture, @", step_type={0}{1}", _filterType,
				AvailableAlertGroupItemFilterType.UrlRegex == _filterType ? string.Empty : string.Concat(" (value='", _filterTypeValue, "')"));
		}

		if (0 < _dimensionTypeId)
			sb.Append($", dimension={_dimensionTypeId}");

		if (_metricTypeId.HasValue)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", metric={0}", (AvailablePartitionTestReportMetricType) _metricTypeId.Value);

		if (_scheduleId.HasValue)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", sched_id={0}", _scheduleId.Value);

		if (_reportTypeId.HasValue)
			sb.AppendFormat(CultureInfo.InvariantCulture, @", report_type={0}", (AvailablePartitionTestReportType) _reportTypeId.Value);

		if (!string.IsNullOrEmpty(_insightIndicatorKey))
			sb.Append($", insight_indicator_key={_insightIndicatorKey}");

		// A tracepoint id takes precedence; the key is printed only when there is no id.
		if (_insightTracepointId.HasValue)
			sb.Append($", insight_tracepoint_id={_insightTracepointId.Value}");
		else if (!string.IsNullOrEmpty(_insightTracepointKey))
			sb.Append($", insight_tracepoint_key={_insightTracepointKey}");

		if (DisplayTestTypeBitFlags > 0)
			sb.Append($", display_test_type_flags={DisplayTestTypeBitFlags.GetBitFlagsString<AvailableDisplayLevelTestTypes>(true)}");

		if (ThresholdNodeToNodeCorrelation > 0)
			sb.Append($", threshold_node_to_node_correlation={ThresholdNodeToNodeCorrelation}");

		if (AnalyticsMetricTypeId.HasValue)
			sb.Append($", analytics_metric_type_id={AnalyticsMetricTypeId.Value}");

		return sb.ToString();
	}

	/// <summary>
	/// Writes the data to the destination in binary format.
	/// </summary>
	/// <param name="writer">The writer to which to write the data.</param>
	public override void Write(BinaryWriter writer)
	{
		// Read takes Version only after base.Read, so the base data must come first in the stream.
		base.Write(writer);

		byte version = Version;

		// Above version 20 the whole body is BSON and the method returns before WriteEndOfRecord;
		// Read returns early on the same condition, so neither side expects the marker for these
		// records.
		if (20 < version)
		{
			First3.WriteBson(this, writer, true, 4);

			return;
		}

		writer.Write(_id);
		writer.Write(_alertGroupId);
		writer.Write(_alertTypeId);
		// This layout stores only the low byte of the subtype, and Read reads one byte back.
		writer.Write((byte) _alertSubtypeId);
		writer.Write(_alertTriggerTypeId);
		// Version 1 records have no node threshold type; Read resets it to zero for them.
		if (1 < version)
			writer.Write(_nodeThresholdTypeId);

		writer.Write(_alertTriggerLevelId);
		// The width of the monitor flags depends on the version compared against this named
		// constant: above it all 64 bits are stored, otherwise only the lower 32.
		if (DerivativeTrendShiftHistoricalWindowDefault < version)
			writer.Write(_monitorTypeBitFlags);
		else
			writer.Write((int) _monitorTypeBitFlags);

		writer.Write(_notificationTypeId);
		writer.Write(_threshold);
		writer.Write(_thresholdPercentage);
		writer.Write(_thresholdUsesOrOperator);
		writer.Write(_reportPriorityId);
		writer.Write(_thresholdReportTimeIntervalCount);
		writer.Write(_historicalReportTimeIntervalCount);
		writer.Write(_triggerOperatorTypeId);
		// Null bounds are written as zero here; whether each was null is stored later as a pair of
		// flags, from version 3, so older records read back zero instead of null.
		writer.Write(_triggerRangeStart.GetValueOrDefault());
		writer.Write(_triggerRangeEnd.GetValueOrDefault());
		First.WriteVarString1(writer, _triggerRegexMatch);
		writer.Write(_reminderFreqMinutesWarning);
		writer.Write(_reminderFreqMinutesCritical);
		First.WriteDateTime(writer, _changeDate);

		// Handle list of IDs.
		byte count = CountNotificationGroupIds;
		writer.Write(count);
		if (0 < count)
		{
			for (byte i = 0; i < count; i++)
			{
				writer.Write(_listNotificationGroupIds[i]);
			}
		}

		// Each nested level adds fields to the one above. A version 12 record ends after the
		// consecutive-run count, while a version 15 DnsTrace record adds record type and TTL but
		// not the name filter, which needs version 16.
		if (2 < version)
		{
			writer.Write(_triggerRangeStart.HasValue);
			writer.Write(_triggerRangeEnd.HasValue);

			if (3 < version)
			{
				writer.Write(_associatedObjectId);

				if (4 < version)
				{
					writer.Write(_isActive);

					if (5 < version)
					{
						writer.Write(_alertGroupItemBitFlags);

						if (6 < version)
						{
							writer.Write(_dataTypeId);

							if (7 < version)
							{
								// Versions 8 to 10 store the modifier as one byte through
								// DataTypeModifierByte; from version 11 the full float is stored.
								if (11 <= version)
									writer.Write(_dataTypeModifier);
								else
									writer.Write(DataTypeModifierByte);

								if (8 < version)
								{
									writer.Write(_derivativeTypeId);

									if (9 < version)
									{
										writer.Write((byte) _filterType);
										First.WriteVarString1(writer, _filterTypeValue);

										if (11 < version)
										{
											// Version 12 added SyntheticErrorTypeBitFlags
											First.WriteNullable(writer, _syntheticErrorTypeBitFlags);

											First.WriteNullable(writer, _triggerConsecutiveRuns);

											if (14 < version)
											{
												// Version 15 added DnsRecordType.
												if (AvailableAlertType.DnsTrace == (AvailableAlertType) _alertTypeId)
												{
													First.WriteNullable(writer, _dnsRecordTypeId);

													First.WriteNullable(writer, _dnsTtl);

													// Version 16 added DnsNameFilter.
													if (15 < version)
													{
														First.WriteVarString1(writer, _dnsNameFilter);
													}
												}

												if (16 < version)
												{
													// Version 17 added the flags list.
													First.WriteCollection1(writer, _listFilters);

													if (17 < version)
													{
														// Version 18 added MetricType and Schedule ID.
														First.WriteNullable(writer, _metricTypeId);

														First.WriteNullable(writer, _scheduleId);

														if (18 < version)
														{
															writer.Write(_endpointNotificationTypeId);

															if (19 < version)
															{
																First.WriteVarString2(writer, _alertInstructions);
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

		// Marks the end of a hand-written record; ReadEndOfRecord consumes it on the way back in.
		First.WriteEndOfRecord(writer);
	}

	/// <summary>
	/// Reads the data in the source in binary format.
	/// </summary>
	/// <param name="reader">The reader from which to read the data.</param>
	public override void Read(BinaryReader reader)
	{
		// A null test version marks the object as loaded through the general layout rather than
		// the synthetic one.
		_isReadFromBinary = true;
		_syntheticNodeTestVersion = null;

		base.Read(reader);

		byte version = Version;

		// The BSON path returns before ReadEndOfRecord and PostDeserialization, so neither runs
		// for these records here.
		if (20 < version)
		{
			First3.ReadBson(this, reader, true);

			return;
		}

		_id = reader.ReadInt32();
		_alertGroupId = reader.ReadInt32();
		_alertTypeId = reader.ReadByte();
		_alertSubtypeId = reader.ReadByte();
		_alertTriggerTypeId = reader.ReadByte();
		// Reset explicitly so that an instance reused for a version 1 record does not keep a value
		// from an earlier read.
		_nodeThresholdTypeId = 0;
		if (1 < version)
			_nodeThresholdTypeId = reader.ReadByte();

		_alertTriggerLevelId = reader.ReadByte();
		if (DerivativeTrendShiftHistoricalWindowDefault < version)
			_monitorTypeBitFlags = reader.ReadInt64();
		else
			_monitorTypeBitFlags = reader.ReadInt32();

		_notificationTypeId = reader.ReadByte();
		_threshold = reader.ReadInt64();
		_thresholdPercentage = reader.ReadSingle();
		_thresholdUsesOrOperator = reader.ReadBoolean();
		_reportPriorityId = reader.ReadByte();
		_thresholdReportTimeIntervalCount = reader.ReadInt16();
		_historicalReportTimeIntervalCount = reader.ReadInt16();
		_triggerOperatorTypeId = reader.ReadByte();
		// Stored as plain floats; they become null further down only when a version 3 or later
		// record says so.
		_triggerRangeStart = reader.ReadSingle();
		_triggerRangeEnd = reader.ReadSingle();
		string existingRegex = null;
		First.ReadVarString1(reader, ref existingRegex);
		// Goes through UpdateTriggerRegexMatch rather than setting the field, in both readers.
		UpdateTriggerRegexMatch(existingRegex, false);
		_reminderFreqMinutesWarning = reader.ReadInt16();
		_reminderFreqMinutesCritical = reader.ReadInt16();
		First.ReadDateTime(reader, ref _changeDate);

		// Handle list of IDs.
		_listNotificationGroupIds?.Clear();
		byte count = reader.ReadByte();
		if (0 < count)
		{
			_listNotificationGroupIds ??= new List<int>(count);

			for (byte i = 0; i < count; i++)
			{
				_listNotificationGroupIds.Add(reader.ReadInt32());
			}
		}

		// Called at the same point in both readers, after the notification ids and before the
		// range flags.
		ClearLight();

		if (2 < version)
		{
			if (!reader.ReadBoolean())
				_triggerRangeStart = null;

			if (!reader.ReadBoolean())
				_triggerRangeEnd = null;

			if (3 < version)
			{
				_associatedObjectId = reader.ReadInt32();

				if (4 < version)
				{
					_isActive = reader.ReadBoolean();

					if (5 < version)
					{
						_alertGroupItemBitFlags = reader.ReadInt32();
						// Runs as soon as the item bit flags are known, before any later field is
						// read.
						PrepareMatch();

						if (6 < version)
						{
							_dataTypeId = reader.ReadByte();

							if (7 < version)
							{
								if (11 <= version)
									_dataTypeModifier = reader.ReadSingle();
								else
									_dataTypeModifier = reader.ReadByte();

								if (8 < version)
								{
									_derivativeTypeId = reader.ReadByte();

									if (9 < version)
									{
										_filterType = (AvailableAlertGroupItemFilterType) reader.ReadByte();
										string existingValue = null;
										First.ReadVarString1(reader, ref existingValue);
										// Assigned through the property rather than the field, so
										// the setter runs on the value just read.
										FilterTypeValue = existingValue;

										if (11 < version)
										{
											// Version 12 added SyntheticErrorTypeBitFlags
											First.ReadNullable(reader, out _syntheticErrorTypeBitFlags);

											First.ReadNullable(reader, out _triggerConsecutiveRuns);

											if (14 < version)
											{
												// Version 15 added DnsRecordType.
												if (AvailableAlertType.DnsTrace == (AvailableAlertType) _alertTypeId)
												{
													First.ReadNullable(reader, out _dnsRecordTypeId);

													First.ReadNullable(reader, ref _dnsTtl);

													// Version 16 added DnsNameFilter.
													if (15 < version)
													{
														First.ReadVarString1(reader, ref _dnsNameFilter);
														// Reassigned through the property so the setter runs
														// on the value that was read into the field.
														DnsNameFilter = _dnsNameFilter;
													}
												}

												if (16 < version)
												{
													// Version 17 added the flags list.
													First.ReadList1<FeederAlertGroupItemFilter>(reader, ref _listFilters);

													if (17 < version)
													{
														// Version 18 added MetricType and Schedule ID.
														First.ReadNullable(reader, ref _metricTypeId);

														First.ReadNullable(reader, out _scheduleId);

														if (18 < version)
														{
															_endpointNotificationTypeId = reader.ReadByte();

															if (19 < version)
															{
																First.ReadVarString2(reader, ref _alertInstructions);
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

		First.ReadEndOfRecord(reader);

		// Only the hand-written path reaches this call.
		PostDeserialization();
	}

	/// <summary>
	/// Writes the data to the destination in binary format, for an individual element of a synthetic test node.
	/// </summary>
	/// <param name="writer">The writer to which to write the data.</param>
	/// <param name="versionTest">The version to use, as appropriate.</param>
	public void WriteForSyntheticNodeTest(BinaryWriter writer, byte versionTest)
	{
		// No base data is written in this layout, and versionTest numbers are separate from the
		// object's Version.
		writer.Write(_id);
		writer.Write(_alertGroupId);
		writer.Write(_alertTypeId);

		// Above test version 57 the full subtype is written and read back as UInt16; below, only
		// one byte.
		if (57 < versionTest)
			writer.Write(_alertSubtypeId);
		else
			writer.Write((byte) _alertSubtypeId);

		writer.Write(_alertTriggerTypeId);
		// Unlike the general layout, node threshold type, range flags, associated object, active
		// flag, item flags and data type are always written here, whatever the test version.
		writer.Write(_nodeThresholdTypeId);

		writer.Write(_alertTriggerLevelId);
		// Above test version 19 all 64 monitor flag bits are written; otherwise only the lower 32.
		if (19 < versionTest)
			writer.Write(_monitorTypeBitFlags);
		else
			writer.Write((int) _monitorTypeBitFlags);

		writer.Write(_notificationTypeId);
		writer.Write(_threshold);
		writer.Write(_thresholdPercentage);
		writer.Write(_thresholdUsesOrOperator);
		writer.Write(_reportPriorityId);
		writer.Write(_thresholdReportTimeIntervalCount);
		writer.Write(_historicalReportTimeIntervalCount);
		writer.Write(_triggerOperatorTypeId);
		writer.Write(_triggerRangeStart.GetValueOrDefault());
		writer.Write(_triggerRangeEnd.GetValueOrDefault());
		First.WriteVarString1(writer, _triggerRegexMatch);
		writer.Write(_reminderFreqMinutesWarning);
		writer.Write(_reminderFreqMinutesCritical);
		First.WriteDateTime(writer, _changeDate);

		// Handle list of IDs.
		byte count = CountNotificationGroupIds;
		writer.Write(count);
		if (0 < count)
		{
			for (byte i = 0; i < count; i++)
			{
				writer.Write(_listNotificationGroupIds[i]);
			}
		}

		writer.Write(_triggerRangeStart.HasValue);
		writer.Write(_triggerRangeEnd.HasValue);
		writer.Write(_associatedObjectId);
		writer.Write(_isActive);
		writer.Write(_alertGroupItemBitFlags);
		writer.Write(_dataTypeId);
		// The modifier is always one byte in this layout, and the reader widens it back to float.
		writer.Write(DataTypeModifierByte);

		// Test version 16 adds the filter type and value, 19 the error flags and run count, 23 the
		// DNS record type and TTL, and 25 the name filter. At test version 20 a DnsTrace item gets
		// the filter and run fields but no DNS fields.
		if (15 < versionTest)
		{
			writer.Write((byte) _filterType);
			First.WriteVarString1(writer, _filterTypeValue);

			if (18 < versionTest)
			{
				First.WriteNullable(writer, _syntheticErrorTypeBitFlags);

				First.WriteNullable(writer, _triggerConsecutiveRuns);

				if (22 < versionTest)
				{
					if (AvailableAlertType.DnsTrace == (AvailableAlertType) _alertTypeId)
					{
						First.WriteNullable(writer, _dnsRecordTypeId);

						First.WriteNullable(writer, _dnsTtl);

						if (24 < versionTest)
						{
							First.WriteVarString1(writer, _dnsNameFilter);

							// Past this named constant the metric type follows, but only inside
							// the DnsTrace branch, so other alert types never carry it in this
							// layout.
							if (JsonSizeV3 < versionTest)
							{
								First.WriteNullable(writer, _metricTypeId);
							}
						}
					}
				}
			}
		}

		// Ends the record with the same marker as the general layout.
		First.WriteEndOfRecord(writer);
	}

	/// <summary>
	/// Reads the data in the source in binary format, for an individual element of a synthetic test node.
	/// </summary>
	/// <param name="reader">The reader from which to read the data.</param>
	/// <param name="versionTest">The version to use, as appropriate.</param>
	public void ReadForSyntheticNodeTest(BinaryReader reader, byte versionTest)
	{
		_isReadFromBinary = true;
		// Records which synthetic test version produced the data, unlike Read, which clears it.
		_syntheticNodeTestVersion = versionTest;

		_id = reader.ReadInt32();
		_alertGroupId = reader.ReadInt32();
		_alertTypeId = reader.ReadByte();

		// Must match the writer's choice at the same test version, or every later field is read
		// from the wrong offset.
		if (57 < versionTest)
			_alertSubtypeId = reader.ReadUInt16();
		else
			_alertSubtypeId = reader.ReadByte();

		_alertTriggerTypeId = reader.ReadByte();

		_nodeThresholdTypeId = reader.ReadByte();

		_alertTriggerLevelId = reader.ReadByte();
		// Mirrors the writer: the wide form is used only above test version 19.
		if (19 < versionTest)
			_monitorTypeBitFlags = reader.ReadInt64();
		else
			_monitorTypeBitFlags = reader.ReadInt32();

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
		string existingRegex = null;
		First.ReadVarString1(reader, ref existingRegex);
		UpdateTriggerRegexMatch(existingRegex, false);
		_reminderFreqMinutesWarning = reader.ReadInt16();
		_reminderFreqMinutesCritical = reader.ReadInt16();
		First.ReadDateTime(reader, ref _changeDate);

		// Handle list of IDs.
		_listNotificationGroupIds?.Clear();
		byte count = reader.ReadByte();
		if (0 < count)
		{
			_listNotificationGroupIds ??= new List<int>(count);

			for (byte i = 0; i < count; i++)
			{
				_listNotificationGroupIds.Add(reader.ReadInt32());
			}
		}

		ClearLight();

		// Both flags are always present in this layout, so a bound that was null when written
		// comes back as null.
		if (!reader.ReadBoolean())
			_triggerRangeStart = null;

		if (!reader.ReadBoolean())
			_triggerRangeEnd = null;

		_associatedObjectId = reader.ReadInt32();
		_isActive = reader.ReadBoolean();
		_alertGroupItemBitFlags = reader.ReadInt32();
		PrepareMatch();
		_dataTypeId = reader.ReadByte();
		// Single byte widened to float, matching DataTypeModifierByte on the write side.
		_dataTypeModifier = reader.ReadByte();

		if (15 < versionTest)
		{
			_filterType = (AvailableAlertGroupItemFilterType) reader.ReadByte();
			string existingValue = null;
			First.ReadVarString1(reader, ref existingValue);
			FilterTypeValue = existingValue;

			if (18 < versionTest)
			{
				First.ReadNullable(reader, out _syntheticErrorTypeBitFlags);

				First.ReadNullable(reader, out _triggerConsecutiveRuns);

				if (22 < versionTest)
				{
					// Decided from the alert type read at the start of this record, as the writer
					// did.
					if (AvailableAlertType.DnsTrace == (AvailableAlertType) _alertTypeId)
					{
						First.ReadNullable(reader, out _dnsRecordTypeId);

						First.ReadNullable(reader, ref _dnsTtl);

						if (24 < versionTest)
						{
							First.ReadVarString1(reader, ref _dnsNameFilter);
							DnsNameFilter = _dnsNameFilter;

							if (JsonSizeV3 < versionTest)
							{
								First.ReadNullable(reader, ref _metricTypeId);
							}
						}
					}
				}
			}
		}

		// This reader does not call PostDeserialization, unlike Read.
		First.ReadEndOfRecord(reader);
	}
}
