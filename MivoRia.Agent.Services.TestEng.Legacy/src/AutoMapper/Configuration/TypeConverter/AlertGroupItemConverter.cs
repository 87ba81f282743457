/*
 * Copies a TestInfoAlertGroupItem onto a FeederAlertGroupItem field by field, filling the
 * destination AutoMapper passes in or a new one. Two fields get special handling. A trigger type
 * of 0 is raised to 1. A metric type equal to the -1 sentinel is skipped, so the destination keeps
 * its own value.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class AlertGroupItemConverter : ITypeConverter<TestInfoAlertGroupItem, FeederAlertGroupItem>
    {
        /// <summary>
        /// Sentinel read as having no metric type; source.MetricTypeId is compared against it
        /// before copying.
        /// </summary>
        private const short TempNullableSubstituteValue = (short)-1;

        public FeederAlertGroupItem Convert(TestInfoAlertGroupItem source, FeederAlertGroupItem destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new FeederAlertGroupItem();

            destination.AlertGroupItemBitFlags = source.AlertGroupItemBitFlags;
            destination.AlertSubtypeId = (ushort)source.AlertSubtypeId;
            destination.AlertTypeId = source.AlertTypeId;

            destination.AlertTriggerLevelId = source.AlertTriggerTypeLevel;
            // Zero is replaced, so a source value of 0 yields 1 while a value of 3 stays 3.
            destination.AlertTriggerTypeId = source.AlertTriggerTypeId == 0 ? (byte)1 : source.AlertTriggerTypeId;

            destination.AssociatedObjectId = source.AssociatedObjectId;
            if (source.MetricTypeId != TempNullableSubstituteValue)
                destination.MetricTypeId = source.MetricTypeId;
            destination.MonitorTypeBitFlags = source.MonitorTypeBitFlags;
            // The enum is converted through its integer value, so both enums must keep matching
            // numbers.
            destination.FilterType = (AvailableAlertGroupItemFilterType)(int)source.FilterType;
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
    }
}
