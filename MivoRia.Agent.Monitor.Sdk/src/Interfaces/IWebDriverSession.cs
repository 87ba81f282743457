using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// A monitor's WebDriver-style session; <see cref="Support.WebDriverSessionBase"/> implements
    /// it. Get(url) runs the test; EndSession hands back the results.
    /// </summary>
    public interface IWebDriverSession : IDisposable
    {
        WebDriverSessionId SessionId { get; }

        Uri CurrentUrl { get; }

        void Initialize(ITestMonitorCapabilities desiredCapabilities);

        void Get(Uri url);

        ITestResults EndSession();

        void DeleteSession();

        void AddStep(string stepName = null, bool skipStepCreation = false);

        object GetRequestData(RequestDataType sourceType, RequestDataFlags flags, Func<object, object> matchExtractCallback);

        void SetHeader(string headerName, string overrideValue, Regex childRegex = null);

        void SetHeaderAll(string headerName, string overrideValue, Regex childRegex = null);

        void SetIndicator(string id, double value);

        void SetOption(string optionName, string optionValue, Regex childRegex = null);

        void SetOptionAll(string optionName, string optionValue, Regex childRegex = null);

        void SetStepName(string stepName);

        void SetTracepoint(string id, string value);
    }

    /// <summary>An element found by a WebDriver session.</summary>
    public interface IWebDriverElement
    {
    }

    /// <summary>A screenshot taken by a WebDriver session.</summary>
    public interface IWebDriverScreenshot
    {
    }

    /// <summary>One input action of a WebDriver action sequence.</summary>
    public interface IWebDriverAction
    {
    }
}
