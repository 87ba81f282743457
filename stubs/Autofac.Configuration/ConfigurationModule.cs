// Replaces Autofac.Configuration.ConfigurationModule (package not served): reads the "modules" and
// "components" sections of an Autofac JSON configuration from an IConfiguration and registers them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autofac.Core;
using Microsoft.Extensions.Configuration;

namespace Autofac.Configuration
{
    public class ConfigurationModule : Module
    {
        public ConfigurationModule(IConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public IConfiguration Configuration { get; }

        protected override void Load(ContainerBuilder builder)
        {
            var defaultAssembly = Configuration["defaultAssembly"];
            foreach (var section in Ordered(Configuration.GetSection("modules")))
                builder.RegisterModule(CreateModule(section, defaultAssembly));
            foreach (var section in Ordered(Configuration.GetSection("components")))
                RegisterComponent(builder, section, defaultAssembly);
        }

        /// <summary>
        /// A module is built like the real package does: through a scratch container, so its
        /// constructor is chosen from the configured parameters and its optional defaults.
        /// </summary>
        private static IModule CreateModule(IConfigurationSection section, string defaultAssembly)
        {
            var type = LoadType(section["type"], defaultAssembly);
            var scratch = new ContainerBuilder();
            scratch.RegisterType(type).AsSelf().WithParameters(Parameters(section.GetSection("parameters")));
            using var container = scratch.Build();
            var module = container.Resolve(type);
            SetProperties(module, section.GetSection("properties"));
            return (IModule)module;
        }

        /// <summary>
        /// This stub never reads a component's "metadata" entries, whereas the
        /// Autofac.Configuration package registers them with the component.
        /// </summary>
        private static void RegisterComponent(ContainerBuilder builder, IConfigurationSection section, string defaultAssembly)
        {
            var type = LoadType(section["type"], defaultAssembly);
            var registration = builder.RegisterType(type).WithParameters(Parameters(section.GetSection("parameters")));

            var services = Ordered(section.GetSection("services")).ToList();
            if (services.Count == 0)
                registration.AsSelf();
            foreach (var service in services)
            {
                var serviceType = LoadType(service["type"], defaultAssembly);
                var key = service["key"];
                if (string.IsNullOrEmpty(key))
                    registration.As(serviceType);
                else
                    registration.Keyed(key, serviceType);
            }

            switch (Normalize(section["instanceScope"]))
            {
                case "singleinstance": registration.SingleInstance(); break;
                case "perlifetimescope": case "instanceperlifetimescope": registration.InstancePerLifetimeScope(); break;
                case "permatchinglifetimescope":
                    registration.InstancePerMatchingLifetimeScope(Ordered(section.GetSection("matchingScopeLifetimeTags")).Select(s => (object)s.Value).ToArray());
                    break;
                case "perrequest": registration.InstancePerRequest(); break;
                case "": case "perdependency": case "instanceperdependency": registration.InstancePerDependency(); break;
                default: throw new InvalidOperationException($"Unknown instanceScope '{section["instanceScope"]}' for component '{section["type"]}'");
            }

            if (Normalize(section["ownership"]).StartsWith("external", StringComparison.Ordinal))
                registration.ExternallyOwned();
            if (IsTrue(section["injectProperties"]))
                registration.PropertiesAutowired();
            if (IsTrue(section["autoActivate"]))
                registration.AutoActivate();

            var properties = section.GetSection("properties");
            if (properties.GetChildren().Any())
                registration.OnActivating(e => SetProperties(e.Instance, properties));
        }

        private static IEnumerable<Parameter> Parameters(IConfigurationSection parameters)
        {
            foreach (var parameter in parameters.GetChildren())
            {
                var name = parameter.Key;
                var value = parameter;
                yield return new ResolvedParameter(
                    (pi, _) => string.Equals(pi.Name, name, StringComparison.OrdinalIgnoreCase),
                    (pi, _) => ConvertTo(value, pi.ParameterType));
            }
        }

        private static void SetProperties(object instance, IConfigurationSection properties)
        {
            foreach (var property in properties.GetChildren())
            {
                var info = instance.GetType().GetProperty(property.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new InvalidOperationException($"Type '{instance.GetType()}' has no property '{property.Key}'");
                info.SetValue(instance, ConvertTo(property, info.PropertyType));
            }
        }

        /// <summary>
        /// A plain value goes through the target type's TypeConverter; a section with children fills
        /// a dictionary (by key) or a list or array (in index order).
        /// </summary>
        private static object ConvertTo(IConfigurationSection section, Type target)
        {
            var children = section.GetChildren().ToList();
            if (children.Count > 0 || (target != typeof(string) && IsCollection(target)))
                return CreateCollection(target, children);

            var text = section.Value;
            if (target == typeof(string) || target == typeof(object))
                return text;
            if (text == null)
                return null;
            var underlying = Nullable.GetUnderlyingType(target) ?? target;
            if (underlying.IsEnum)
                return Enum.Parse(underlying, text.Replace("-", string.Empty), true);
            if (underlying == typeof(Type))
                return Type.GetType(text, true);
            return TypeDescriptor.GetConverter(underlying).ConvertFromInvariantString(text);
        }

        private static bool IsCollection(Type target) =>
            target.IsArray || FindGeneric(target, typeof(IEnumerable<>)) != null;

        private static object CreateCollection(Type target, List<IConfigurationSection> children)
        {
            var dictionaryType = FindGeneric(target, typeof(IDictionary<,>)) ?? FindGeneric(target, typeof(IReadOnlyDictionary<,>));
            if (dictionaryType != null)
            {
                var args = dictionaryType.GetGenericArguments();
                var dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                foreach (var child in children)
                    dictionary[TypeDescriptor.GetConverter(args[0]).ConvertFromInvariantString(child.Key)] = ConvertTo(child, args[1]);
                return dictionary;
            }

            var elementType = target.IsArray ? target.GetElementType() : FindGeneric(target, typeof(IEnumerable<>))?.GetGenericArguments()[0]
                ?? throw new InvalidOperationException($"Cannot convert configuration section '{children.FirstOrDefault()?.Path}' to {target}");
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var child in children.OrderBy(c => int.TryParse(c.Key, out var i) ? i : int.MaxValue))
                list.Add(ConvertTo(child, elementType));
            if (target.IsArray)
            {
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return list;
        }

        private static Type FindGeneric(Type target, Type definition)
        {
            if (target.IsGenericType && target.GetGenericTypeDefinition() == definition)
                return target;
            return target.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }

        private static Type LoadType(string typeName, string defaultAssembly)
        {
            if (string.IsNullOrWhiteSpace(typeName))
                throw new InvalidOperationException("A configured module or component has no 'type'");
            var type = Type.GetType(typeName, false, true);
            if (type == null && !string.IsNullOrEmpty(defaultAssembly) && !typeName.Contains(','))
                type = Type.GetType($"{typeName}, {defaultAssembly}", false, true);
            return type ?? throw new InvalidOperationException($"Type '{typeName}' named in the configuration could not be loaded");
        }

        private static IEnumerable<IConfigurationSection> Ordered(IConfigurationSection section) =>
            section.GetChildren().OrderBy(c => int.TryParse(c.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : int.MaxValue);

        private static string Normalize(string value) => (value ?? string.Empty).Replace("-", string.Empty).Replace("_", string.Empty).ToLowerInvariant();

        private static bool IsTrue(string value) => bool.TryParse(value, out var b) && b;
    }
}
