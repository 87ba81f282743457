using Autofac;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Registration;
using Xunit;

namespace Services.Tests;

/// <summary>
/// The TxEng message factories (MivoRia.Agent.Services.Messages, internal), resolved through the container as
/// TxEngMessagesModule registers them.
/// </summary>
public class TxEngMessagesFactoryTests
{
    private sealed class Addresses : IMicroserviceDirectory
    {
        public MicroserviceAddress CommEng { get; } = new("CommEng");
        public MicroserviceAddress DataEng { get; } = new("DataEng");
        public MicroserviceAddress LogEng { get; } = new("LogEng");
        public MicroserviceAddress TestEng { get; } = new("TestEng");
        public MicroserviceAddress TxEng { get; } = new("TxEng");
    }

    private sealed class Limits : ISystemLimitsPolicy
    {
        public int TransactionErrorCodeMaxLength => 64;
        public int TransactionErrorMessageMaxLength => 1024;
    }

    private static IContainer Container()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<TxEngMessagesModule>();
        builder.RegisterType<Addresses>().As<IMicroserviceDirectory>();
        builder.RegisterType<Limits>().As<ISystemLimitsPolicy>();
        return builder.Build();
    }

    [Fact]
    public void ScriptComplete_ForAFailedScript_CarriesItsStatusCode()
    {
        using var container = Container();
        var txEnvelope = container.Resolve<ITxEnvelope>(new TypedParameter(typeof(IReadOnlyDictionary<string, string>), new Dictionary<string, string>()),
            new TypedParameter(typeof(string), "open('x';"));

        var message = container.Resolve<ITxiScriptCompleteMessageFactory>().Create(UniqueMessageId.NewUniqueMessageId(), txEnvelope,
            "common.results.error.tx.error.syntax-error", "missing ) after argument list");

        // a null status code would report the failed run as a success
        Assert.Equal("common.results.error.tx.error.syntax-error", message.StatusCode);
        Assert.Equal("missing ) after argument list", message.StatusMessage);
    }
}
