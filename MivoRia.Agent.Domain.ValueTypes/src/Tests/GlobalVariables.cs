using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Read-only name to value table of a test run's global variables. Text form: a flat JSON
    /// object, e.g. {"host":"a"}. Invalid is a distinct instance, not an empty table.
    /// </summary>
    [TypeConverter(typeof(GlobalVariablesTypeConverter))]
    public sealed class GlobalVariables : IReadOnlyDictionary<string, string>
    {
        public GlobalVariables(IDictionary<string, string> variables)
        {
            if (variables == null) throw new ArgumentNullException(nameof(variables));
            _variables = new Dictionary<string, string>(variables);
        }

        /// <summary>
        /// Parses the text written by the type converter; a text that is not a JSON object of
        /// strings throws FormatException.
        /// </summary>
        public static GlobalVariables FromString(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            if (json == InvalidString) return Invalid;
            try
            {
                return new GlobalVariables(JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                                           ?? throw new FormatException("null is not a variable set"));
            }
            catch (JsonException e)
            {
                throw new FormatException($"Invalid GlobalVariables string format: {json}", e);
            }
        }

        public string this[string key] => _variables[key];
        public IEnumerable<string> Keys => _variables.Keys;
        public IEnumerable<string> Values => _variables.Values;
        public int Count => _variables.Count;
        public bool ContainsKey(string key) => _variables.ContainsKey(key);
        public bool TryGetValue(string key, out string value) => _variables.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _variables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => ReferenceEquals(this, Invalid) ? InvalidString : $"GlobalVariables[{Count}]";

        public static readonly GlobalVariables Invalid = new GlobalVariables(new Dictionary<string, string>());

        private readonly Dictionary<string, string> _variables;
        private const string InvalidString = "<GlobalVariables.Invalid>";
    }
}
