/*
 * Creates ILegacyMonoTestFilter instances by resolving them from the Autofac lifetime scope given
 * at construction, so each instance's lifetime follows its registration in that scope.
 */
namespace MivoRia.Agent.Dto.Internal.Factories;

using Autofac;

using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Dto.Interfaces.Factories;

internal class LegacyMonoTestFilterFactory : ILegacyMonoTestFilterFactory
{
  private ILifetimeScope _Scope { get; }

  public ILegacyMonoTestFilter Create() => _Scope.Resolve<ILegacyMonoTestFilter>();

  public LegacyMonoTestFilterFactory(ILifetimeScope scope)
  {
    _Scope = scope;
  }
}
