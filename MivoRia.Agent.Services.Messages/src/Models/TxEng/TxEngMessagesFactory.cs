/*
 * Builds transaction-engine messages and envelopes by resolving them from an Autofac scope, after
 * checking the arguments each one needs. Length limits for error codes and messages are read from
 * the system limits policy on every call. Values go in either as typed parameters, matched by
 * type, or as named parameters, matched by constructor parameter name, so those names must stay in
 * step with the constructors.
 */
using Autofac;

using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxEngMessagesFactory: ITransactionExecuteScriptMessageFactory, ITransactionResultAvailableMessageFactory, ITxEnvelopeFactory, ITxiStopTestExecutionMessageFactory, ITxiExecuteScriptMessageFactory, ITxiWebDriverCommandResponseMessageFactory, ITxiScriptCompleteMessageFactory
{
    private ILifetimeScope _Scope { get; }
    private IMicroserviceDirectory _MicroserviceDirectory { get; }
    private ISystemLimitsPolicy _SystemLimitsPolicy { get; }

    /// <summary>
    /// A new parameter is built on each access and keyed on the directory's runtime type.
    /// </summary>
    private TypedParameter _MicroserviceDirectoryParameter => new (_MicroserviceDirectory.GetType(), _MicroserviceDirectory);

    ITransactionExecuteScriptMessage ITransactionExecuteScriptMessageFactory.Create(ITestEnvelope testEnvelope)
    {
        if (testEnvelope == null) throw new ArgumentNullException(nameof(testEnvelope), "Test envelope cannot be null!");

        // No destination is passed, so the resolved constructor's remaining parameters are left to
        // the container.
        return _Scope.Resolve<ITransactionExecuteScriptMessage>(_MicroserviceDirectoryParameter, new TypedParameter(typeof(ITestEnvelope), testEnvelope));
    }

    ITransactionResultAvailableMessage ITransactionResultAvailableMessageFactory.Create(MicroserviceAddress destination, ITestEnvelope testEnvelope, string? status)
    {
        if (testEnvelope == null) throw new ArgumentNullException(nameof(testEnvelope), "Test envelope cannot be null!");

        // Status goes by name, so it binds to the parameter called status even when it is null and
        // cannot be taken by another string parameter; renaming that parameter breaks the match.
        return _Scope.Resolve<ITransactionResultAvailableMessage>(_MicroserviceDirectoryParameter, new TypedParameter(destination.GetType(), destination), new TypedParameter(typeof(ITestEnvelope), testEnvelope), new NamedParameter("status", status));
    }

    ITxEnvelope ITxEnvelopeFactory.Create(IReadOnlyDictionary<string, string> contextData, string script)
    {
        return _Scope.Resolve<ITxEnvelope>(new TypedParameter(typeof(IReadOnlyDictionary<string, string>), contextData), new TypedParameter(typeof(string), script));
    }

    ITxiStopTestExecutionMessage ITxiStopTestExecutionMessageFactory.Create(string errorCode, string errorMessage)
    {
        // Null gives ArgumentNullException, while empty or whitespace gives
        // ArgumentOutOfRangeException on the next line.
        if (errorCode is null) throw new ArgumentNullException(nameof(errorCode));
        if(string.IsNullOrWhiteSpace(errorCode)) throw new ArgumentOutOfRangeException(nameof(errorCode), "Empty or all-whitespace error code not allowed!");
        // The limit is inclusive: with a limit of 10, a 10-character code passes and an
        // 11-character code throws.
        if(errorCode.Length > _SystemLimitsPolicy.TransactionErrorCodeMaxLength) throw new ArgumentOutOfRangeException(nameof(errorCode), $"Error code exceeded {_SystemLimitsPolicy.TransactionErrorCodeMaxLength} characters!");
        // A null message skips the length check, and an empty one passes it.
        if(errorMessage != null && errorMessage.Length > _SystemLimitsPolicy.TransactionErrorMessageMaxLength) throw new ArgumentOutOfRangeException(nameof(errorMessage), $"Error message exceeded {_SystemLimitsPolicy.TransactionErrorMessageMaxLength} characters!");
        return _Scope.Resolve<ITxiStopTestExecutionMessage>(_MicroserviceDirectoryParameter, new NamedParameter("errorCode", errorCode), new NamedParameter("errorMessage", errorMessage));
    }

    ITxiExecuteTxScriptMessage ITxiExecuteScriptMessageFactory.Create(ITxEnvelope txEnvelope)
    {
        if (txEnvelope == null) throw new ArgumentNullException(nameof(txEnvelope), "Transaction envelope cannot be null!");
        // Only the envelope is supplied, so which constructor of the resolved type runs depends on
        // what the container can fill.
        return _Scope.Resolve<ITxiExecuteTxScriptMessage>(new TypedParameter(typeof(ITxEnvelope), txEnvelope));
    }

    ITxiWebDriverCommandResponseMessage ITxiWebDriverCommandResponseMessageFactory.Create(ushort responseCode, string responseData, UniqueMessageId senderId)
    {
        if (responseData == null) throw new ArgumentNullException(nameof(responseData), "Response data cannot be null!");
        // Whitespace-only data, such as three spaces, is rejected like an empty string.
        if (string.IsNullOrWhiteSpace(responseData)) throw new ArgumentOutOfRangeException(nameof(responseData), "Response data cannot be empty or whitespace!");
        if(senderId == UniqueMessageId.Invalid) throw new ArgumentOutOfRangeException(nameof(senderId), "Sender ID was Invalid!");
        // responseCode is not checked, so any ushort from 0 to 65535 is accepted.
        return _Scope.Resolve<ITxiWebDriverCommandResponseMessage>(new TypedParameter(responseCode.GetType(), responseCode), new TypedParameter(typeof(string), responseData), new TypedParameter(senderId.GetType(), senderId));
    }

    /// <summary>
    /// Sender ID is checked before the envelope; statusCode and statusMessage may be null and go by name.
    /// </summary>
    ITxiScriptCompleteMessage ITxiScriptCompleteMessageFactory.Create(UniqueMessageId senderId,  ITxEnvelope txEnvelope, string? statusCode, string? statusMessage)
    {
        if (senderId == UniqueMessageId.Invalid) throw new ArgumentOutOfRangeException(nameof(senderId), "Sender ID was Invalid!");
        if (txEnvelope == null) throw new ArgumentNullException(nameof(txEnvelope), "Transaction envelope was null!");
        // The two optional strings share a type, so a typed parameter could not tell them apart;
        // naming each one keeps it bound to its own constructor parameter.
        return _Scope.Resolve<ITxiScriptCompleteMessage>(_MicroserviceDirectoryParameter, new TypedParameter(senderId.GetType(), senderId), new TypedParameter(typeof(ITxEnvelope), txEnvelope), new NamedParameter("statusCode", statusCode), new NamedParameter("statusMessage", statusMessage));
    }

    public TxEngMessagesFactory(ILifetimeScope scope, IMicroserviceDirectory microserviceDirectory, ISystemLimitsPolicy systemLimitsPolicy)
    {
        // Each dependency is checked here and the properties have no setters, so a constructed
        // factory always holds a scope, a directory and a policy.
        _Scope = scope ?? throw new ArgumentNullException(nameof(scope), "Scope cannot be null!");
        _MicroserviceDirectory = microserviceDirectory ?? throw new ArgumentNullException(nameof(microserviceDirectory), "Microservice directory cannot be null!");
        _SystemLimitsPolicy = systemLimitsPolicy ?? throw new ArgumentNullException(nameof(systemLimitsPolicy), "System limits policy cannot be null!");
    }
}
