/*
 * Autofac module that registers this assembly's DTO components. Load runs the base module's
 * registration first and then the explicit groups: AutoMapper converters, business objects, DTOs,
 * factories and the monitor type table. Every explicit registration is InstancePerLifetimeScope,
 * so all resolutions inside one lifetime scope share a single instance. Converter types are found
 * by scanning two assemblies with reflection instead of being listed by hand.
 */
using Autofac;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Dto.Interfaces.Factories;
using MivoRia.Agent.Dto.Internal;
using MivoRia.Agent.Dto.Internal.AutoMapper;
using MivoRia.Agent.Dto.Internal.AutoMapper.Converters;
using MivoRia.Agent.Dto.Internal.Factories;
using MivoRia.Agent.Dto.Models;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Serializer.Support;
using MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters;
using System.Linq;
using System.Reflection;

namespace MivoRia.Agent.Dto.Module
{
    internal class DtoAutoModule : AutoRegisterModule
    {
        #region Methods

        protected override void Load(ContainerBuilder builder)
        {
            // The explicit registrations come after base.Load. Under Autofac's rule that the last
            // registration wins, they take precedence for any service the base module also
            // registers.
            base.Load(builder);

            RegisterAutoMapperConverters(builder);
            RegisterBusinessObjectTypes(builder);
            RegisterDtoTypes(builder);
            RegisterFactories(builder);
            RegisterMonitorTypeSchemeIdTable(builder);
        }

        /// <summary>
        ///     Registers the AutoMapper converters.
        /// </summary>
        /// <param name="builder"></param>
        protected void RegisterAutoMapperConverters(ContainerBuilder builder)
        {
            // Selects every concrete class in this assembly that implements a closed
            // ITypeConverter<,>. GetTypes also returns internal and nested types, so those
            // converters are included too.
            var converterTypes = Assembly.GetExecutingAssembly().GetTypes().Where(x => !x.IsAbstract && !x.IsInterface && x.GetInterfaces().Any(y => y.IsGenericType && y.GetGenericTypeDefinition() == typeof(ITypeConverter<,>)));
            // BooleanObjectConverter is used only to locate the serializer support assembly, which
            // is then scanned with the same filter.
            var predefinedConverterTypes = typeof(BooleanObjectConverter).Assembly.GetTypes().Where(x => !x.IsAbstract && !x.IsInterface && x.GetInterfaces().Any(y => y.IsGenericType && y.GetGenericTypeDefinition() == typeof(ITypeConverter<,>)));

            // RegisterTypes without As registers each converter as its own concrete type, so a
            // converter is resolved by its class and not by its ITypeConverter interface.
            builder.RegisterTypes(predefinedConverterTypes.ToArray()).InstancePerLifetimeScope();
            builder.RegisterTypes(converterTypes.ToArray()).InstancePerLifetimeScope();
        }

        /// <summary>
        ///     Registers the business objects.
        /// </summary>
        /// <param name="builder"></param>
        protected void RegisterBusinessObjectTypes(ContainerBuilder builder)
        {
            builder.RegisterType<TestMonitorTypePrioritizerBo>().As<ITestMonitorTypePrioritizerBo>().InstancePerLifetimeScope();
            // LegacyMonoTestFilter requires a prioritizer in its constructor, and the registration
            // on the line above supplies it.
            builder.RegisterType<LegacyMonoTestFilter>().As<ILegacyMonoTestFilter>().InstancePerLifetimeScope();
        }

        /// <summary>
        ///     Registers the DTO types.
        /// </summary>
        /// <param name="builder"></param>
        protected void RegisterDtoTypes(ContainerBuilder builder)
        {
            builder.RegisterType<AgentEntityDto>().As<IDto>().InstancePerLifetimeScope();
            builder.RegisterType<Validator>().As<IValidator>().InstancePerLifetimeScope();
            builder.RegisterType<EntityDataMapper>().As<IEntityDataMapper>().InstancePerLifetimeScope();
            // DynamicConfigDto needs an IValidator, and the Validator registration above provides
            // it within the same scope.
            builder.RegisterType<DynamicConfigDto>().As<IDynamicConfigDto>().InstancePerLifetimeScope();
        }

        /// <summary>
        ///     Registers the factories.
        /// </summary>
        /// <param name="builder"></param>
        protected void RegisterFactories(ContainerBuilder builder)
        {
            builder.RegisterType<LegacyMonoTestFilterFactory>().As<ILegacyMonoTestFilterFactory>().InstancePerLifetimeScope();
        }

        /// <summary>
        ///     Registers a component providing an implementation for the synthetic node monitor type table.
        /// </summary>
        /// <param name="builder"></param>
        protected void RegisterMonitorTypeSchemeIdTable(ContainerBuilder builder)
        {
            // Because MonitorTypeSchemeIdTable implements its methods explicitly, registering it
            // under the interface is the only way callers can reach them.
            builder.RegisterType<MonitorTypeSchemeIdTable>().As<IMonitorTypeSchemeIdTable>().InstancePerLifetimeScope();
        }
        #endregion Methods
    }
}
