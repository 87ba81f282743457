// Replaces Nancy.Configuration.INancyEnvironment/DefaultNancyEnvironment and
// Nancy.Json.JsonConfiguration: the typed settings the JSON serializer reads.
using System;
using System.Collections.Generic;

namespace Nancy.Configuration
{
    public interface INancyEnvironment
    {
        T GetValue<T>();
        void AddValue<T>(T value);
    }

    public class DefaultNancyEnvironment : INancyEnvironment
    {
        private readonly Dictionary<Type, object> _values = new Dictionary<Type, object>();
        public T GetValue<T>() => _values.TryGetValue(typeof(T), out var v) ? (T)v : default;
        public void AddValue<T>(T value) => _values[typeof(T)] = value;
    }
}

namespace Nancy.Json
{
    public class JsonConfiguration
    {
        public static readonly JsonConfiguration Default = new JsonConfiguration();
        public bool RetainCasing { get; set; }
    }
}
