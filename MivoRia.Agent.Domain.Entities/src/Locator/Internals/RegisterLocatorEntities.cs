/*
 * Maps each locator model class to its interface in an Autofac container, so any code that
 * resolves one of these nine interfaces gets the matching class. Autofac calls Load when the
 * module is added to a ContainerBuilder.
 */
using Autofac;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Domain.Entities.Locator.Models;
using MivoRia.Agent.Foundation.Container;
namespace MivoRia.Agent.Domain.Entities.Locator.Internals
{
    internal class RegisterLocatorEntities : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is set, so Autofac's default applies: each resolve builds a new
            // instance, and nothing is shared between consumers.
            builder.RegisterType<DirectivesDirectives>().As<IDirectivesDirectives>();
            builder.RegisterType<LocatorIncludeSource>().As<ILocatorIncludeSource>();
            builder.RegisterType<LocatorDirectives>().As<ILocatorDirectives>();
            builder.RegisterType<PlatformAction>().As<IPlatformAction>();
            builder.RegisterType<PlatformArchitectureDirectives>().As<IPlatformArchitectureDirectives>();
            builder.RegisterType<PlatformTargetDirectives>().As<IPlatformTargetDirectives>();
            builder.RegisterType<PlatformTypeDirectives>().As<IPlatformTypeDirectives>();
            builder.RegisterType<PlatformVariantDirectives>().As<IPlatformVariantDirectives>();
            builder.RegisterType<TargetNodesList>().As<ITargetNodesList>();
        }
    }
}
