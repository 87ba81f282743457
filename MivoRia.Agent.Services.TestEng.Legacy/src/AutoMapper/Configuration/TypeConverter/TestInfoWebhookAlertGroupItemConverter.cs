/*
 * Converts a webhook alert group item into the same FeederAlertGroupItem type used for test alert
 * items, narrowing most numeric ids to byte. It copies fewer fields than the test alert
 * conversion, so filter, id, monitor flag, error flag and regex fields keep whatever the
 * destination already held.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class TestInfoWebhookAlertGroupItemConverter : ITypeConverter<TestInfoWebhookAlertGroupItem, FeederAlertGroupItem>
    {
        /// <summary>
        /// A metric type of -1 means none, so the copy is skipped and the destination value stays.
        /// </summary>
        private const short TempNullableSubstituteValue = (short)-1;

        public FeederAlertGroupItem Convert(TestInfoWebhookAlertGroupItem source, FeederAlertGroupItem destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new FeederAlertGroupItem();

            destination.AlertGroupItemBitFlags = (int)source.AlertGroupItemBitFlags;
            // The subtype is narrowed straight to the ushort field size.
            destination.AlertSubtypeId = (ushort)source.AlertSubtypeId;
            destination.AlertTriggerLevelId = (byte)source.AlertTriggerLevelId;
            // The check runs on the byte-narrowed trigger type: 0 becomes 1, while 2 stays 2.
            destination.AlertTriggerTypeId = (byte)source.AlertTriggerTypeId == 0 ? (byte)1 : (byte)source.AlertTriggerTypeId;
            destination.AlertTypeId = (byte)source.AlertTypeId;
            destination.AssociatedObjectId = source.AssociatedObjectId;
            destination.IsActive = source.IsActive;
            if(source.MetricTypeId != TempNullableSubstituteValue)
                destination.MetricTypeId = source.MetricTypeId;
            destination.TriggerOperatorTypeId = (byte)source.TriggerOperatorTypeId;
            destination.TriggerRangeEnd = source.TriggerRangeEnd;
            destination.TriggerRangeStart = source.TriggerRangeStart;

            return destination;
        }
    }
}
