/*
 * Registers this assembly's DTO-layer types in an Autofac container builder. After the base
 * module's Load, it uses reflection to register every concrete AutoMapper type converter in the
 * executing assembly. It then registers the monitor type discriminator and the DTO, mapper and
 * factory types against their interfaces. Each registration here is per lifetime scope, so one
 * instance is shared within a scope.
 */
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Foundation.Container;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Internal;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Dto.Internal;
using MivoRia.Hawk.Agent.Dto.Models;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Serializer.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Module
{
	internal class DtoAutoModule : AutoRegisterModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			RegisterAutoMapperConverters(builder);
			RegisterBoTypes(builder);
			RegisterDtoTypes(builder);
		}

		protected void RegisterAutoMapperConverters(ContainerBuilder builder)
		{
			// Only non-abstract classes that implement some closed ITypeConverter<,> pass the
			// filter, and RegisterTypes registers them as their own concrete types.
			IEnumerable<System.Type> types = Assembly.GetExecutingAssembly().GetTypes().Where(x => !x.IsAbstract && !x.IsInterface && x.GetInterfaces().Any(y => y.IsGenericType && y.GetGenericTypeDefinition() == typeof(ITypeConverter<,>)));

			builder.RegisterTypes(types.ToArray())
				.InstancePerLifetimeScope();
		}
		protected void RegisterBoTypes(ContainerBuilder builder)
		{
			builder.RegisterType<TestMonitorTypeDiscriminatorBo>()
				.As<ITestMonitorTypeDiscriminatorBo>().InstancePerLifetimeScope();
		}

		protected void RegisterDtoTypes(ContainerBuilder builder)
		{
			builder.RegisterType<BaseTestDto>()
				.As <IBaseTestDto>().InstancePerLifetimeScope();

			builder.RegisterType<InternalDataMapper>()
				.As<IInternalDataMapper>().InstancePerLifetimeScope();

			builder.RegisterType<DynamicConfigDto>()
				.As<IDynamicConfigDto>().InstancePerLifetimeScope();

			// Because the factory is per lifetime scope, its injected ILifetimeScope is the scope
			// it was resolved from, and it resolves test interfaces from that scope.
			builder.RegisterType<InternalTestFactory>()
				.As<IInternalTestFactory>().InstancePerLifetimeScope();
		}
	}
}
