/*
 * Registers the serializer and mapping components in Autofac. Serializers and mappers are bound to
 * their interfaces, one instance per lifetime scope. Every concrete ITypeConverter in the
 * converter assembly is found by reflection and registered as its own type, so any new converter
 * class there is picked up without editing this module.
 */
using System.Linq;
using System.Reflection;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Foundation.Container;
using MivoRia.Hawk.Agent.Serializer.Internal.MessagePack;
using MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper;
using Mivoria.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper;
using MivoRia.Hawk.Agent.Serializer.Interfaces;

namespace MivoRia.Hawk.Agent.Serializer.Serializer
{
    public class SerializerAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterMessagePackSerializerComponents(builder);

            RegisterAutoMapperComponents(builder);
        }

        protected void RegisterAutoMapperComponents(ContainerBuilder builder)
        {
            // The scan covers every type in the assembly of SyntheticNodeTestConverter and keeps
            // the non-abstract classes that implement any closed ITypeConverter<,>.
            var typesToLoad = typeof(SyntheticNodeTestConverter).Assembly.GetTypes()
                .Where(x => !x.IsAbstract
                    && !x.IsInterface
                    && x.GetInterfaces().Any(y => y.IsGenericType && y.GetGenericTypeDefinition() == typeof(ITypeConverter<,>)));
            
            // RegisterTypes without As registers each converter only as its own concrete type, not
            // as the ITypeConverter interface.
            builder.RegisterTypes(typesToLoad.ToArray()).InstancePerLifetimeScope();
            
            // Each lifetime scope gets its own mapper instance, which serializers resolved in the
            // same scope share.
            builder.RegisterType<SyntheticNodeTestMapper>().As<ISyntheticNodeTestMapper>().InstancePerLifetimeScope();
            builder.RegisterType<SyntheticNodeConfigurationDataMapper>().As<ISyntheticNodeConfigurationDataMapper>().InstancePerLifetimeScope();
        }

        protected void RegisterMessagePackSerializerComponents(ContainerBuilder builder)
        {
            // Each service registered here differs, so the order of calls in Load does not change
            // which implementation wins.
            builder.RegisterType<HawkSerializer>().As<ISerializer>().InstancePerLifetimeScope();
            builder.RegisterType<SyntheticNodeConfigurationDataSerializer>().As<ISyntheticNodeConfigurationDataSerializer>().InstancePerLifetimeScope();
        }
    }
}
