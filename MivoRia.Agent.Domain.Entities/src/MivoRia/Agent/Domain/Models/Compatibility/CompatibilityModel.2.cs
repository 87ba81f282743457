/*
 * Top-level compatibility snapshot that joins the alert, insight, custom data element and label
 * models. The two list properties default to empty arrays, while Alerts and Insights stay null
 * until assigned.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class CompatibilityModel
    {
        public AlertCompatibilityModel Alerts { get; internal set; }
        public InsightCompatibilityModel Insights { get; internal set; }
        public IReadOnlyList<CustomTestDataElementCompatibilityModel> CustomTestDataElements { get; internal set; } = Array.Empty<CustomTestDataElementCompatibilityModel>();
        public IReadOnlyList<LabelCompatibilityModel> Labels { get; internal set; } = Array.Empty<LabelCompatibilityModel>();
    }
}
