/*
 * Webhook counterpart of the alert group item conversion: it copies a smaller set of fields and
 * narrows several to int, ushort or byte with explicit casts. It applies the same two rules: a
 * trigger type of 0 is stored as 1, and a metric type of -1 is treated as absent.
 */
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class TestInfoWebhookAlertGroupItemConverter : ITypeConverter<TestInfoWebhookAlertGroupItem, FeederAlertGroupItem>
	{
		/// <summary>
		/// Sentinel for an unset metric type; a source value of -1 leaves the destination's
		/// MetricTypeId unchanged.
		/// </summary>
		private const short TempNullableSubstituteValue = -1;

		#region ITypeConverter<TestInfoWebhookAlertGroupItem,FeederAlertGroupItem> Members

		public FeederAlertGroupItem Convert(TestInfoWebhookAlertGroupItem source, FeederAlertGroupItem destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new FeederAlertGroupItem();
			}
			destination.AlertGroupItemBitFlags = (int)source.AlertGroupItemBitFlags;
			destination.AlertSubtypeId = (ushort)source.AlertSubtypeId;
			destination.AlertTriggerLevelId = (byte)source.AlertTriggerLevelId;
			// The test is made on the byte-cast value: 0 gives 1, and 4 gives 4.
			destination.AlertTriggerTypeId = (byte)source.AlertTriggerTypeId == 0 ? (byte)1 : (byte)source.AlertTriggerTypeId;
			destination.AlertTypeId = (byte)source.AlertTypeId;
			destination.AssociatedObjectId = source.AssociatedObjectId;
			destination.IsActive = source.IsActive;
			if (source.MetricTypeId != TempNullableSubstituteValue)
			{
				destination.MetricTypeId = source.MetricTypeId;
			}
			destination.TriggerOperatorTypeId = (byte)source.TriggerOperatorTypeId;
			destination.TriggerRangeEnd = source.TriggerRangeEnd;
			destination.TriggerRangeStart = source.TriggerRangeStart;
			return destination;
		}
		#endregion
	}
}
