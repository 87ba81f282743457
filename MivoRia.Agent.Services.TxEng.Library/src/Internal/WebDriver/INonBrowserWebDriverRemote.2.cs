/*
 * Disposable remote that starts from a new-session command, runs web driver commands tagged with
 * message ids, and ends by returning results.
 */
using System;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver;

internal interface INonBrowserWebDriverRemote : IDisposable
{
	string MonitorSchemeId { get; }

	void ExecuteWebDriverCommand(IWebDriverCommand command, UniqueMessageId messageId);

	void InitializeAndStart(INewSessionCommand command, UniqueMessageId returnMessageId);

	/// <summary>
	/// Returns the test results paired with a time frame as a two-item tuple.
	/// </summary>
	Tuple<ITestResults, TimeFrame> EndWebDriver();
}
