/*
 * Autofac module that registers GlobalLogger and the logger factory as single instances, plus the
 * six level interceptors. Each interceptor is registered both as IInterceptor and as itself,
 * because RegisterTypeModule attaches them by passing this array to InterceptedBy, which looks
 * them up by concrete type.
 */
using Autofac;
using Castle.DynamicProxy;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging.Internal.Interceptors;
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Foundation.Logging.Internal;

internal class AutoRegisterLoggingComponents : AutoRegisterModule {
    public static readonly Type[] LoggerInterceptorTypes = [
        typeof(VerboseLevelInterceptor),
        typeof(DebugLevelInterceptor),
        typeof(InfoLevelInterceptor),
        typeof(WarnLevelInterceptor),
        typeof(ErrorLevelInterceptor),
        typeof(FatalLevelInterceptor)
    ];

    protected override void Load(Autofac.ContainerBuilder builder) {
        // Runs the base module's own registrations before the logging ones are added.
        base.Load(builder);
        builder.RegisterType<GlobalLogger>().SingleInstance();
        builder.RegisterType<AgentLoggerFactory>().As<IAgentLoggerFactory>().SingleInstance();
        RegisterLoggerInterceptors(builder);
    }

    private void RegisterLoggerInterceptors(Autofac.ContainerBuilder builder) {
        foreach (var interceptorType in LoggerInterceptorTypes)
            builder.RegisterType(interceptorType)
                .As<IInterceptor>()
                .AsSelf()
                .SingleInstance();
    }
}
