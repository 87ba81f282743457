// Replaces Autofac.Extras.DynamicProxy (package not served): EnableClassInterceptors and
// InterceptedBy, making the registration activate a Castle.Core class proxy whose interceptors are
// resolved from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Builder;
using Autofac.Core;
using Castle.DynamicProxy;

namespace Autofac.Extras.DynamicProxy
{
    public static class RegistrationExtensions
    {
        private const string InterceptorsPropertyName = "Autofac.Extras.DynamicProxy.RegistrationExtensions.InterceptorsPropertyName";

        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        /// <summary>
        /// Activates a generated subclass of the implementation type, so calls to its virtual
        /// members pass through the interceptors named by InterceptedBy. A type that cannot be
        /// subclassed from outside its assembly (sealed or not public) is left unproxied.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> EnableClassInterceptors<TLimit, TActivatorData, TRegistrationStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TRegistrationStyle> registration)
            where TActivatorData : ConcreteReflectionActivatorData
        {
            if (registration == null) throw new ArgumentNullException(nameof(registration));

            var implementationType = registration.ActivatorData.ImplementationType;
            if (implementationType.IsSealed || !ProxyUtil.IsAccessible(implementationType))
                return registration;

            registration.ActivatorData.ImplementationType =
                ProxyGenerator.ProxyBuilder.CreateClassProxyType(implementationType, Type.EmptyTypes, ProxyGenerationOptions.Default);

            registration.OnPreparing(e =>
            {
                var interceptors = GetInterceptorServices(e.Component)
                    .Select(service => (IInterceptor)e.Context.ResolveService(service))
                    .ToArray();
                // The proxy's constructors take the interceptors first, then the original arguments.
                e.Parameters = new Parameter[] { new PositionalParameter(0, interceptors) }.Concat(e.Parameters);
            });

            return registration;
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InterceptedBy<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> builder, params Type[] interceptorServiceTypes)
        {
            if (interceptorServiceTypes == null || interceptorServiceTypes.Any(t => t == null))
                throw new ArgumentNullException(nameof(interceptorServiceTypes));
            return InterceptedBy(builder, interceptorServiceTypes.Select(t => (Service)new TypedService(t)).ToArray());
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InterceptedBy<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> builder, params Service[] interceptorServices)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            var existing = builder.RegistrationData.Metadata.TryGetValue(InterceptorsPropertyName, out var value)
                ? (IEnumerable<Service>)value
                : Enumerable.Empty<Service>();
            builder.RegistrationData.Metadata[InterceptorsPropertyName] = existing.Concat(interceptorServices).Distinct().ToArray();
            return builder;
        }

        private static IEnumerable<Service> GetInterceptorServices(IComponentRegistration registration) =>
            registration.Metadata.TryGetValue(InterceptorsPropertyName, out var value) ? (IEnumerable<Service>)value : Enumerable.Empty<Service>();
    }
}
