/*
 * An Autofac module that registers the pieces that turn locator file JSON into objects. It
 * registers every converter found in the locator assembly, a JSON serializer for each interface
 * and model pair, the deploy engine policy, and a factory delegate for executors. The executor
 * delegate decides what to build from a named id parameter supplied at resolve time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Domain.Entities.Locator.Models;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;
using MivoRia.Agent.Services.MicroserviceProcess;
using Newtonsoft.Json;

#pragma warning disable IDE0130

namespace MivoRia.Agent.Services.DeployEng.Library.Internal;

/// <summary>
/// Regsiter classes responsible for creating elements from a locator file
/// </summary>
internal class RegisterLocatorParserClasses : AutoRegisterModule
{
    protected override void Load(ContainerBuilder builder)
    {
        //register LocatorConverters
        TypeInfo locator = typeof(LocatorDirectivesConverter).GetTypeInfo();
        // Scans every type in the assembly that holds LocatorDirectivesConverter and keeps those
        // whose interfaces, inherited ones included, contain ILocatorConverter. A new converter
        // class placed in that assembly is picked up with no further registration.
        Type[] converters = locator.Assembly.GetTypes()
                                  .Where(t => t.GetTypeInfo().GetInterfaces().Contains(typeof(ILocatorConverter)))
                                  .ToArray();
        // Each converter is exposed only as JsonConverter, so a consumer asking for all
        // JsonConverter instances receives the whole set.
        builder.RegisterTypes(converters).As<JsonConverter>();

        //register LocatorJsonSerializer with different types
        RegisterLocatorJsonSerializer<IDirectivesDirectives, DirectivesDirectives>(builder);
        RegisterLocatorJsonSerializer<ILocatorIncludeSource, LocatorIncludeSource>(builder);
        RegisterLocatorJsonSerializer<ILocatorDirectives, LocatorDirectives>(builder);
        RegisterLocatorJsonSerializer<IPlatformAction, PlatformAction>(builder);
        RegisterLocatorJsonSerializer<IPlatformArchitectureDirectives, PlatformArchitectureDirectives>(builder);
        RegisterLocatorJsonSerializer<IPlatformTargetDirectives, PlatformTargetDirectives>(builder);
        RegisterLocatorJsonSerializer<IPlatformTypeDirectives, PlatformTypeDirectives>(builder);
        RegisterLocatorJsonSerializer<IPlatformVariantDirectives, PlatformVariantDirectives>(builder);
        RegisterLocatorJsonSerializer<ITargetNodesList, TargetNodesList>(builder);
        // One policy instance is created per lifetime scope and shared by everything resolved in
        // that scope.
        builder.RegisterType<DeployEngPolicy>().As<IDeployEngPolicy>().InstancePerLifetimeScope();
        builder.Register<IExecutor>( (c, p )  => 
        {
            // The caller must supply a string parameter named id. Only install_agent is handled,
            // and for it a second parameter named parameters, holding the lists of argument
            // dictionaries, is also read.
            string id = p.Named<string>("id");
            if(id == "install_agent")
            {
                IList<IDictionary<string, IList<string>>> parameters = p.Named<IList<IDictionary<string, IList<string>>>>("parameters");
                return new InstallAgentExecutor(
                    c.Resolve<IContainerScopeProvider>(), 
                    c.Resolve<MivoRia.Agent.Foundation.Platform.IPlatform>(), 
                    parameters,
                    c.Resolve<MivoRia.Agent.Services.Messages.IMicroserviceDirectory>(),
                    c.Resolve<IDeployEngPolicy>(),
                    c.Resolve<IDownloadQueues>(),
                    c.Resolve<IMessagingProvider>(),
                    c.Resolve<MivoRia.Agent.Services.Messages.IMicroserviceDirectory>(),
                    c.Resolve<IMessageDispatcher>(),
                    c.Resolve<IAgentInstallStorage>());
            }

            // Any other id makes the delegate return null rather than an executor.
            return null;
        });
    }
    
    #region helper methods

    /// <summary>
    /// helper function to register a LocatorJsonSerializer with the Autofac container.
    /// </summary>
    /// <param name="builder"></param>
    /// <typeparam name="TInterface"></typeparam>
    /// <typeparam name="TType"></typeparam>
    private void RegisterLocatorJsonSerializer<TInterface, TType>(ContainerBuilder builder)
        where TInterface : class
        where TType : class
    {
        // A fresh serializer is built for every resolution, typed by the interface and the
        // concrete model it maps between.
        builder.RegisterType<LocatorJsonSerializer<TInterface, TType>>().InstancePerDependency();
    }
    
    #endregion
}
