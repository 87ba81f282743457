// Replaces Nancy.NancyModule (route builders Get/Post/Put/Delete/Options, Request, Context,
// Response formatter) and Nancy.DynamicDictionary/DynamicDictionaryValue (route captures and form
// fields read through `dynamic`, converted implicitly to string, Guid, int, long or bool).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Nancy.Configuration;

namespace Nancy
{
    public abstract class NancyModule
    {
        internal List<Route> Routes { get; } = new List<Route>();

        public NancyContext Context { get; set; }
        public Request Request => Context?.Request;
        public IResponseFormatter Response => new DefaultResponseFormatter(Context, Environment);
        public INancyEnvironment Environment { get; set; }

        public void Get(string path, Func<dynamic, object> action) => AddRoute("GET", path, action);
        public void Post(string path, Func<dynamic, object> action) => AddRoute("POST", path, action);
        public void Put(string path, Func<dynamic, object> action) => AddRoute("PUT", path, action);
        public void Delete(string path, Func<dynamic, object> action) => AddRoute("DELETE", path, action);
        public void Options(string path, Func<dynamic, object> action) => AddRoute("OPTIONS", path, action);

        private void AddRoute(string method, string path, Func<dynamic, object> action) =>
            Routes.Add(new Route(method, path, action, this));
    }

    /// <summary>
    /// One route: literal segments match without regard to case, "{name}" captures a segment,
    /// "{name:guid}" / "{name:int}" only a Guid / integer, and "{name*}" the rest of the path.
    /// </summary>
    internal class Route
    {
        private readonly string[] _segments;

        public Route(string method, string path, Func<dynamic, object> action, NancyModule module)
        {
            Method = method;
            Action = action;
            Module = module;
            _segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        public string Method { get; }
        public Func<dynamic, object> Action { get; }
        public NancyModule Module { get; }
        public int LiteralCount => _segments.Count(s => !s.StartsWith("{"));

        public DynamicDictionary Match(string path)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var captures = new DynamicDictionary();
            for (int i = 0; i < _segments.Length; i++)
            {
                string segment = _segments[i];
                if (!segment.StartsWith("{"))
                {
                    if (i >= parts.Length || !string.Equals(segment, parts[i], StringComparison.OrdinalIgnoreCase))
                        return null;
                    continue;
                }
                string[] capture = segment.Trim('{', '}').Split(':');
                string name = capture[0];
                if (name.EndsWith("*"))
                {
                    captures[name.TrimEnd('*')] = string.Join("/", parts.Skip(i));
                    return captures;
                }
                if (i >= parts.Length)
                    return null;
                string constraint = capture.Length > 1 ? capture[1] : null;
                string value = Uri.UnescapeDataString(parts[i]);
                if ((constraint == "guid" && !Guid.TryParse(value, out _)) || (constraint == "int" && !int.TryParse(value, out _)))
                    return null;
                captures[name] = value;
            }
            return parts.Length == _segments.Length ? captures : null;
        }
    }

    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, DynamicDictionaryValue> _values =
            new Dictionary<string, DynamicDictionaryValue>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            get => _values.TryGetValue(name, out var v) ? v : new DynamicDictionaryValue(null);
            set => _values[name] = value as DynamicDictionaryValue ?? new DynamicDictionaryValue((object)value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }
    }

    public class DynamicDictionaryValue
    {
        public DynamicDictionaryValue(object value) { Value = value; }

        public object Value { get; }
        public bool HasValue => Value != null;
        public override string ToString() => Value?.ToString();

        public static implicit operator string(DynamicDictionaryValue v) => v?.Value?.ToString();
        public static implicit operator Guid(DynamicDictionaryValue v) => v.Value is Guid g ? g : Guid.Parse(v.ToString());
        public static implicit operator int(DynamicDictionaryValue v) => Convert.ToInt32(v.Value);
        public static implicit operator long(DynamicDictionaryValue v) => Convert.ToInt64(v.Value);
        public static implicit operator bool(DynamicDictionaryValue v) => Convert.ToBoolean(v.Value);
    }
}
