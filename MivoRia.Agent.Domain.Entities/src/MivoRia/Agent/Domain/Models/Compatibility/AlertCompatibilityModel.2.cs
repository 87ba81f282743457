/*
 * Groups the alert items and the summary alert items with one 64-bit MonitorTypeBitFlags value.
 * Both lists start as shared empty arrays, so an unset list enumerates as empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class AlertCompatibilityModel
    {
        public long MonitorTypeBitFlags { get; internal set; }

        public IReadOnlyList<AlertCompatibilityItemModel> AlertItems { get; internal set; } = Array.Empty<AlertCompatibilityItemModel>();

        public IReadOnlyList<SummaryAlertCompatibilityItemModel> SummaryAlertItems { get; internal set; } = Array.Empty<SummaryAlertCompatibilityItemModel>();
    }
}
