/*
 * Describes a web driver that runs without a browser: it starts from a new-session command,
 * executes commands tied to message IDs, and on ending returns test results with their time frame.
 */
using System;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages;


namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    internal interface INonBrowserWebDriverRemote : IDisposable, ITestExecutionMetricsProvider
    {
        string MonitorSchemeId { get; }




        void InitializeAndStart(INewSessionCommand command, UniqueMessageId returnMessageId);




        void ExecuteWebDriverCommand(IWebDriverCommand command, UniqueMessageId messageId);




        Tuple<ITestResults, TimeFrame> EndWebDriver();
    }
}
