/*
 * Carries serialized results bytes together with the test identity, division and monitor type that
 * go with them on upload.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal sealed record SerializedResultsPayload(
    byte[] Data,
    AvailableTestIdentificationType TestIdType,
    Int64 TestId,
    int DivisionId,
    AvailableMonitorType MonitorType);
