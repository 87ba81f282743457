/*
 * Builds update-policies messages from the Autofac scope given at construction. It first checks
 * that the destination is a real address and that a supplied policy map is not empty.
 */
using Autofac;

using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Messages.Models.Control;

internal class ControlMessagesFactory: IUpdatePoliciesMessageFactory
{
    private ILifetimeScope _Container { get; }

    public ControlMessagesFactory(ILifetimeScope globalScope) => _Container = globalScope;

    IUpdatePoliciesMessage IUpdatePoliciesMessageFactory.Create(MicroserviceAddress destination, IReadOnlyDictionary<string, string>? updatedPolicies)
    {
        if (destination == MicroserviceAddress.Invalid) throw new ArgumentException("Must be a valid microservice or component address object.", nameof(destination));
        // Null is allowed and means no policy map; only a non-null map with zero entries throws.
        if (updatedPolicies != null && !updatedPolicies.Any()) throw new ArgumentException("Must not be an empty dictionary.", nameof(updatedPolicies));

        // Both values go in as typed parameters, matched to constructor parameters by type, so the
        // destination is keyed on its runtime type.
        return _Container.Resolve<IUpdatePoliciesMessage>(new TypedParameter(destination.GetType(), destination), new TypedParameter(typeof(IReadOnlyDictionary<string, string>), updatedPolicies!));
    }
}
