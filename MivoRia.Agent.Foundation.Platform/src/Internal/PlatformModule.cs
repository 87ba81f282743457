using Autofac;
using MivoRia.Agent.Foundation.Container;

namespace MivoRia.Agent.Foundation.Platform.Internal
{
	/// <summary>
	/// Registers device, operating system and platform as one instance per lifetime scope.
	/// </summary>
	internal class PlatformModule : AutoRegisterModule
	{
		/// <summary>
		/// Let users super this with a type that implements IPlatform if they have their own plugin platform
		/// support implementation.
		/// </summary>
		public PlatformModule(PlatformType? platformIdOverride = null)
		{
			PlatformIdOverride = platformIdOverride;
		}

		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<CommonDevice>()
				.As<IDeviceInfo>()
				.InstancePerLifetimeScope();

			var osInstanceRegistrationContext = builder.RegisterType<CommonOperatingSystem>()
				.As<IOperatingSystemInfo>()
				.InstancePerLifetimeScope();

			builder.RegisterType<CommonPlatform>().As<IPlatform>().InstancePerLifetimeScope();

			if (PlatformIdOverride.HasValue)
			{
				// Passes the override as a nullable PlatformType so it matches the optional
				// constructor parameter.
				osInstanceRegistrationContext.WithParameter(new TypedParameter(typeof(PlatformType?), PlatformIdOverride));
			}
		}

		public PlatformType? PlatformIdOverride { get; private set; }
	}
}
