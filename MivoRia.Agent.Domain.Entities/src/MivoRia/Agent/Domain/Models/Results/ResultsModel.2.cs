/*
 * Root of a results batch: monitor results typed as the abstract base, plus captures, with both
 * lists defaulting to empty arrays.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Results
{
    public class ResultsModel
    {
        public IReadOnlyList<MonitorTestResultsModel> MonitorResults { get; internal set; } = Array.Empty<MonitorTestResultsModel>();

        public IReadOnlyList<CaptureDataModel> Captures { get; internal set; } = Array.Empty<CaptureDataModel>();
    }
}
