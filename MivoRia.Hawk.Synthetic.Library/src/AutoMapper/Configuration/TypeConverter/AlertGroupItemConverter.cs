/*
 * Copies a test's alert group item onto a FeederAlertGroupItem field by field, filling a supplied
 * destination or creating one. Two value rules apply: a trigger type of 0 is stored as 1, and a
 * metric type of -1 is treated as absent.
 */
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class AlertGroupItemConverter : ITypeConverter<TestInfoAlertGroupItem, FeederAlertGroupItem>
	{
		/// <summary>
		/// Sentinel for an unset metric type; when the source holds -1, MetricTypeId keeps whatever
		/// the destination already had.
		/// </summary>
		private const short TempNullableSubstituteValue = -1;

		#region ITypeConverter<TestInfoAlertGroupItem,FeederAlertGroupItem> Members

		public FeederAlertGroupItem Convert(TestInfoAlertGroupItem source, FeederAlertGroupItem destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new FeederAlertGroupItem();
			}
			destination.AlertGroupItemBitFlags = source.AlertGroupItemBitFlags;
			destination.AlertSubtypeId = (ushort)source.AlertSubtypeId;
			destination.AlertTypeId = source.AlertTypeId;
			destination.AlertTriggerLevelId = source.AlertTriggerTypeLevel;
			// A trigger type of 0 is never passed on: 0 becomes 1, while 3 stays 3.
			destination.AlertTriggerTypeId = source.AlertTriggerTypeId == 0 ? (byte)1 : source.AlertTriggerTypeId;
			destination.AssociatedObjectId = source.AssociatedObjectId;
			if (source.MetricTypeId != TempNullableSubstituteValue)
			{
				destination.MetricTypeId = source.MetricTypeId;
			}
			destination.MonitorTypeBitFlags = source.MonitorTypeBitFlags;
			// Plain numeric cast to the feeder enum; a number with no named member is carried over
			// as is.
			destination.FilterType = (AvailableAlertGroupItemFilterType)source.FilterType;
			destination.FilterTypeValue = source.FilterTypeValue;
			destination.Id = source.Id;
			destination.IsActive = source.IsActive;
			destination.SyntheticErrorTypeBitFlags = source.SyntheticErrorTypeBitFlags;
			destination.TriggerOperatorTypeId = source.TriggerOperatorTypeId;
			destination.TriggerRangeEnd = source.TriggerRangeEnd;
			destination.TriggerRangeStart = source.TriggerRangeStart;
			destination.TriggerRegexMatch = source.TriggerRegexMatch;
			return destination;
		}
		#endregion
	}
}
