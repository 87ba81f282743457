/*
 * Extends the user settings contract with an optional maximum log length, so callers that read
 * only the four base settings can keep using ISnoUserSettingsPolicy.
 */
using System.Net.Http;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Shared.SafeRegex;


namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ISnoUserSettingsPolicy2 : ISnoUserSettingsPolicy
    {
        int? MaxLogLength { get; }
    }
}
