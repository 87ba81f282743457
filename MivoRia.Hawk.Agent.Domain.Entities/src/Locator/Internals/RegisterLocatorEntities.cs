/*
 * Autofac module that maps each locator model class to its interface, so resolving one of these
 * interfaces builds the matching model.
 */
using Autofac;
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Models;
using MivoRia.Hawk.Agent.Foundation.Container;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Internals
{
    internal class RegisterLocatorEntities : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is given, so Autofac's default applies and each resolve creates a new,
            // empty instance. If another type is later registered against one of these interfaces,
            // the later registration becomes the default.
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
