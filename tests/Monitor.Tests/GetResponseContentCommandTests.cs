using System.Reflection;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Internal;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;
using Xunit;

namespace Monitor.Tests;

/// <summary>
/// cp/getresponsecontent runs its extract callback on the data the session hands it and returns the text.
/// </summary>
public class GetResponseContentCommandTests
{
    [Fact]
    public void ResponseContentInOneBuffer_IsReturnedOnce()
    {
        var extracted = new List<string>();
        var command = CreateCommand(extracted);
        command.Initialize("{\"sourceType\":\"resp-content\"}");

        // One buffer in the list gives exactly one extract call.
        command.Execute(Session(new List<EncodedDataBuffer> { new EncodedDataBuffer("hello") }));

        Assert.Equal(new[] { "hello" }, extracted);
    }

    [Fact]
    public void MissingSourceType_IsReportedAsInvalidArgument()
    {
        var command = CreateCommand(new List<string>());
        command.Initialize("{\"pattern\":\"hello\"}");

        // Initialize accepts the JSON without sourceType; the missing field is reported only when
        // Execute runs.
        Assert.Throws<InvalidArgumentException>(() => command.Execute(Session(new EncodedDataBuffer("hello"))));
    }

    private static GetResponseContentCommand CreateCommand(List<string> extracted) =>
        new(new WebDriverEntityJsonSerializer(new List<JsonConverter>()),
            Fake<ITestLimitsPolicy>((m, a) => m.Name == "get_RegexTimeout" ? (object)new MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds(1000) : 1024),
            new StringProcessor(),
            Fake<IWebDriverCommandResponseFactory>((m, a) => { extracted.Add((string)a[0]); return null; }),
            Fake<IDataCacheProvider>((m, a) => false),
            new System.IO.Abstractions.FileSystem());

    // The session hands the given target data to the command's callback, as GetRequestData does.
    private static IWebDriverSession Session(object targetData) =>
        Fake<IWebDriverSession>((m, a) => m.Name == nameof(IWebDriverSession.GetRequestData) ? ((Func<object, object>)a[2])(targetData) : null);

    /// <summary>
    /// Every interface call on the returned proxy is routed to the handler.
    /// </summary>
    private static T Fake<T>(Func<MethodInfo, object[], object> handler)
    {
        var proxy = DispatchProxy.Create<T, Handler>();
        ((Handler)(object)proxy).Invoke_ = handler;
        return proxy;
    }

    /// <summary>
    /// DispatchProxy.Create needs a non-sealed proxy class with a parameterless constructor.
    /// </summary>
    public class Handler : DispatchProxy
    {
        public Func<MethodInfo, object[], object> Invoke_;
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Invoke_(targetMethod, args);
    }
}
