/*
 * Autofac module that registers one implementation type with its services, lifetime and ownership,
 * and always attaches the logging interceptors. It is built either from type-name strings, where
 * each service may carry its own key as key:TypeName, or through CreateInstance from Type objects,
 * where one optional key applies to every service. The constructors only resolve and store the
 * settings; Load turns them into a single registration.
 */
using Autofac;
using Autofac.Extras.DynamicProxy;
using Module = Autofac.Module;

namespace MivoRia.Agent.Foundation.Logging;

public class RegisterTypeModule : Module {
    public enum InstanceScope {
        PerDependency,
        PerLifetimeScope,
        PerRequest,
        SingleInstance,
        // Names the services use for the same lifetimes, mapped in Load.
        InstancePerDependency,
        InvocationInstance,
        LifetimeScope,
        // One instance per lifetime scope, shared by the consumers of that scope.
        SameKeyDependency,
        SameInstance,
        RegistrationInstance,
        Singleton
    }

    /// <summary>
    /// Each service string is split at its first occurrence of this character; see
    /// ParseServicesStrings.
    /// </summary>
    public const char ServiceKeyDelimiter = ':';

    protected Type ImplementationType { get; private set; }
    /// <summary>
    /// A null or blank key makes a typed service and any other key a named one; the list stays null
    /// when no services were given.
    /// </summary>
    protected IReadOnlyList<KeyValuePair<string, Type>> Services { get; private set; }
    protected InstanceScope Scope { get; private set; }
    protected bool ExternallyOwned { get; private set; } = false;

    /// <summary>
    /// Public entry to the protected Type-based constructor, defaulting to a new instance per
    /// resolve.
    /// </summary>
    public static RegisterTypeModule CreateInstance(
        Type type,
        IEnumerable<Type>? services = null,
        InstanceScope instanceScope = InstanceScope.PerDependency,
        string? key = null,
        bool externallyOwned = false
    ) {
        var module = new RegisterTypeModule(type, services, instanceScope, key, externallyOwned);
        return module;
    }

    public RegisterTypeModule(string type, IList<string>? services = null, InstanceScope instanceScope = InstanceScope.PerDependency, bool externallyOwned = false) {
        // throwOnError is true, so a type name that cannot be resolved fails here at construction
        // rather than later in Load.
        ImplementationType = Type.GetType(type, true)!;

        if (services is not null)
            Services = ParseServicesStrings(services);

        Scope = instanceScope;
        ExternallyOwned = externallyOwned;
    }

    protected RegisterTypeModule(
        Type type,
        IEnumerable<Type>? services,
        InstanceScope instanceScope,
        string? key = null,
        bool externallyOwned = false
    ) {
        ImplementationType = type;

        // Pairs the single key with every service: services IA and IB with key k become two named
        // registrations under k, and a null key makes both typed.
        if (services is not null)
            Services = services.Select(serviceType_ => KeyValuePair.Create(key, serviceType_)).ToList();

        Scope = instanceScope;
        ExternallyOwned = externallyOwned;
    }

    protected override void Load(Autofac.ContainerBuilder builder) {
        base.Load(builder);

        var registration = builder.RegisterType(ImplementationType);

        // Without services, Autofac registers the type as itself. A named service can be reached
        // only by its key, not by its type alone.
        if ((Services?.Count ?? 0) > 0)
            foreach (var type in Services)
                if (!string.IsNullOrWhiteSpace(type.Key))
                    registration.Named(type.Key, type.Value);
                else
                    registration.As(type.Value);

        // Values not listed, including out-of-range casts, fall to the default branch and get a
        // new instance per resolve.
        switch (Scope) {
            case InstanceScope.PerLifetimeScope:
            case InstanceScope.LifetimeScope:
            case InstanceScope.SameKeyDependency:
                registration.InstancePerLifetimeScope();
                break;
            case InstanceScope.PerRequest:
                registration.InstancePerRequest();
                break;
            case InstanceScope.SingleInstance:
            case InstanceScope.RegistrationInstance:
            case InstanceScope.Singleton:
                registration.SingleInstance();
                break;
            // 074's SameInstance registrations (message channels, trigger actions, shared
            // variables) are built with per-call parameters, so each resolve is a new instance.
            case InstanceScope.SameInstance:
            case InstanceScope.PerDependency:
            default:
                registration.InstancePerDependency();
                break;
        }

        if (ExternallyOwned) {
            // The container will not dispose instances created by this registration.
            registration.ExternallyOwned();
        }

        // Every registration gets class proxies, which intercept only virtual members, with all
        // six level interceptors resolved by their concrete types.
        registration
            .EnableClassInterceptors()
            .InterceptedBy(Internal.AutoRegisterLoggingComponents.LoggerInterceptorTypes);
    }

    /// <summary>
    /// Entries are parsed lazily and forced by ToList, so errors surface in the constructor.
    /// "primary: NS.IFoo, Asm" gives key primary and type name NS.IFoo, Asm. "NS.IFoo" has no
    /// colon, so it gives a null key and the untrimmed name. ":NS.IFoo" throws
    /// ArgumentOutOfRangeException. " :NS.IFoo" gives an empty key, which Load treats as a typed
    /// service.
    /// </summary>
    protected IReadOnlyList<KeyValuePair<string, Type>> ParseServicesStrings(IEnumerable<string> services) {
        var pairs = services
            .Select(typeName => new {
                typeName,
                keyPos = typeName.IndexOf(ServiceKeyDelimiter, StringComparison.OrdinalIgnoreCase)
            })
            .Select(e => new {
                e,
                keyName = e.keyPos > 0 ? e.typeName[..e.keyPos].Trim() : null
            })
            .Select(e => new {
                e,
                serviceTypeName =
                    e.e.keyPos > 0 ? e.e.typeName[(e.e.keyPos + 1)..].Trim() :
                    e.e.keyPos == -1 ? e.e.typeName :
                    throw new ArgumentOutOfRangeException(nameof(services), $"Service definition '{e.e.typeName}' specifies an empty key/name value")
            })
            .Select(e => new {
                e,
                serviceType = Type.GetType(e.serviceTypeName, true)!
            })
            .Select(e => KeyValuePair.Create(e.e.e.keyName, e.serviceType));

        return pairs.ToList();
    }

}
