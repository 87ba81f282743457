/*
 * Holds per-member settings, and more than one may sit on a field or property, that turn clearing,
 * cloning, equality, monitoring and randomization on or off for that member. SetupRandomization
 * runs once per attribute instance and fills in unset randomization bounds from the member's type,
 * throwing for unsupported types or inverted ranges. GetMonitorOverrideValue finds a named static
 * method by reflection on first use, then caches a delegate that turns the member's value into
 * display text. Nullable backing fields record which randomization settings were assigned, so
 * defaults only fill gaps and never overwrite an explicit value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class AutoMemberAttribute : Attribute
    {
        /// <summary>RndName of a dictionary's values (the "$Value" form callers also write as text).</summary>
        public const string RndNameValueConstant = "$Value";
        /// <summary>
        /// Member-name suffix that marks a version field whose random value is pinned to the
        /// parent's current version.
        /// </summary>
        private const string VersionRandomizationName = ".Version";
        /// <summary>
        /// Parameter names an override method may declare; each is matched by name and by type, not
        /// by position.
        /// </summary>
        private const string MonitorOverrideValueParameter = "value";
        private const string MonitorOverrideFormatParameter = "format";
        private const string MonitorOverrideIsPivotedParameter = "isPivoted";

        /// <summary>
        /// Set only after SetupRandomizationPrivate returns, so a setup that throws leaves it false
        /// and the next call runs setup again.
        /// </summary>
        private bool _isSetup;
        /// <summary>
        /// Three states: null lets the caller decide, true forces pivoted monitoring and false
        /// forbids it (see the two internal properties below).
        /// </summary>
        private bool? _doMonitorPivoted;
        private Func<object, object, MonitorFormat, bool, string> _monitorOverrideFunc;
        /// <summary>
        /// Nullable so "never set" differs from an explicit 0; the public properties read 0 for
        /// unset, so setup code must test HasValue on these fields instead.
        /// </summary>
        private int? _rndBoolPct;
        private int? _rndFixedCount;
        private int? _rndMaxCount;
        private int? _rndMinCount;
        private int? _rndHasValuePct;
        private long? _rndMaxValue;
        private long? _rndMinValue;

        public int MaxArrayItems { get; set; } = 100;
        public bool DoClear { get; set; } = true;
        public bool DoClone { get; set; } = true;
        public bool DoEquals { get; set; } = true;
        public bool DoEqualsApproximate { get; set; } = false;
        public bool DoMonitor { get; set; } = true;
        public bool DoRandomize { get; set; } = true;
        public DateTimeUtility.Format TimestampFormat { get; set; } = DateTimeUtility.Format.MMDDYYYYHHMISS;
        public char[] RndAllowedCharacters { get; set; }
        public int RndBoolPercentage { get => _rndBoolPct ?? 0; set { _rndBoolPct = value; } }
        public double[] RndDoubleValues { get; set; }
        public int RndMaxCount { get => _rndMaxCount ?? 0; set { _rndMaxCount = value; } }
        public int RndMinCount { get => _rndMinCount ?? 0; set { _rndMinCount = value; } }
        public int RndFixedCount { get => _rndFixedCount ?? 0; set { _rndFixedCount = value; } }
        public int RndHasValuePercentage { get => _rndHasValuePct ?? 0; set { _rndHasValuePct = value; } }
        public long RndMaxValue { get => _rndMaxValue ?? 0; set { _rndMaxValue = value; } }
        public long RndMinValue { get => _rndMinValue ?? 0; set { _rndMinValue = value; } }
        public RandomizeStringCase RndString { get; set; }
        public string RndName { get; set; }
        public string[] RndStringValues { get; set; }
        public bool DoMonitorPivoted { get => _doMonitorPivoted ?? false; set => _doMonitorPivoted = value; }
        public string MonitorDisplayOverride { get; set; }

        public byte Version { get; set; }

        internal bool DoMonitorPivotedAlways { get => _doMonitorPivoted == true; }
        internal bool DoMonitorPivotedNever { get => _doMonitorPivoted == false; }
        
        public void SetupRandomization(string name, Type type, object parentObject)
        {
            if (_isSetup) return;
            SetupRandomizationPrivate(name, type, parentObject);
            _isSetup = true;
        }

        private void SetupRandomizationPrivate(string name, Type type, object parentObject)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            var isNullable = underlyingType != null || type.IsClass;
            var nonNullableType = underlyingType ?? type;
            // A null name or a "$"-prefixed one (such as RndNameValueConstant) is replaced by the
            // member name passed in.
            if (RndName == null || RndName[0] == '$') RndName = name;

            // Reference and Nullable<T> members default to a 50% chance of holding a value unless
            // a percentage was set explicitly.
            if (isNullable && !_rndHasValuePct.HasValue) _rndHasValuePct = 50;

            // Types that randomize themselves need no bounds here; the has-value default above
            // still applies to them.
            if (typeof(IRandomize).IsAssignableFrom(type))
                return;

            // Check built-in types
            if (type.IsClass)
            {
                // A string with a fixed list of candidate values needs no count bounds; otherwise
                // it and the recognised collection types get count bounds.
                if (type == typeof(string))
                {
                    if (RndStringValues == null) ValidateMinMaxCounts();
                }
                else if (type.IsArray || 
                    typeof(System.Collections.IDictionary).IsAssignableFrom(type) ||
                    typeof(System.Collections.IList).IsAssignableFrom(type) ||
                    (type.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(type.GetGenericTypeDefinition().MakeGenericType(typeof(object))))
                    ) ValidateMinMaxCounts();
                else if (type == typeof(System.Net.IPAddress))
                {
                    // We will not randomize these
                }
                else throw new NotImplementedException($"Randomization for type {ObjectUtility.GetCSharpTypeName(type, true)} has not been implemented.");
            }
            else if (nonNullableType.IsEnum)
            {
                // Explicit candidate values take priority, so the enum's own values are not read.
                if (RndDoubleValues != null) return; // GIVE BENEFIT OF A DOUBT
                var enumValues = Enum.GetValues(nonNullableType);
                // An enum with no members falls back to the range 0 to 1.
                if (enumValues.GetLength(0) == 0)
                {
                    _rndMinValue = 0;
                    _rndMaxValue = 1;
                }
                else if (Attribute.GetCustomAttribute(nonNullableType, typeof(FlagsAttribute)) != null)
                {
                    // Both bounds already given means nothing is derived for a flags enum.
                    if (_rndMinValue.HasValue && _rndMaxValue.HasValue) return;
                    long? defaultValue = null;
                    long eval;
                    foreach (var val in enumValues)
                    {
                        eval = Convert.ToInt64(val);
                        // Tracks the largest member as defaultValue and the smallest positive
                        // member as the minimum; zero and negative members never become the
                        // minimum.
                        if (!defaultValue.HasValue || eval > defaultValue)
                            defaultValue = eval;
                        if ((eval > 0) && (!_rndMinValue.HasValue || eval < _rndMinValue))
                            _rndMinValue = eval;
                    }
                    // For flags 1, 2 and 4: the largest is 4, the minimum 1, so the maximum
                    // becomes 2*4-1 = 7.
                    if (!_rndMaxValue.HasValue)
                        _rndMaxValue = (2 * defaultValue.Value) - _rndMinValue;
                }
                else
                {
                    var doubleList = new List<double>();
                    foreach (var val in enumValues) doubleList.Add(Convert.ToDouble(val));
                    IEnumerable<double> doubleEnum = doubleList;
                    // For a plain enum the random value is picked from its member values, kept as
                    // doubles.
                    if (_rndMinValue.HasValue || _rndMaxValue.HasValue)
                    {
                        // Minimum inclusive, maximum exclusive: members 0,1,2,3 with min 1 and max
                        // 3 leave {1,2}. The query is lazy and reads the fields when ToArray runs.
                        var whereDouble = doubleList.Where((x) => (!_rndMinValue.HasValue || (x >= _rndMinValue.Value)) && (!_rndMaxValue.HasValue || (x < _rndMaxValue.Value)));
                        // If the bounds exclude every member, all members stay candidates rather
                        // than none.
                        if (whereDouble.Any()) doubleEnum = whereDouble;
                    }
                    RndDoubleValues = doubleEnum.ToArray();
                }
            }
            else
            {
                // A ".Version" member on a BaseVersionedData parent always randomizes to the
                // parent's CurrentVersion, unless min, max and candidate values were all set
                // already.
                if (
                    (!_rndMinValue.HasValue || !_rndMaxValue.HasValue || RndDoubleValues == null) &&
                    parentObject is BaseVersionedData parentData &&
                    name.EndsWith(VersionRandomizationName)
                ) RndDoubleValues = new double[] { parentData.CurrentVersion };
                else if (nonNullableType == typeof(DateTime) || nonNullableType == typeof(TimeSpan) || nonNullableType == typeof(IPAddressStruct))
                {
                    // Dates, time spans and IPAddressStruct get numeric bounds defaulting to 0 to
                    // 100 when no candidate values are listed.
                    if (RndDoubleValues == null) ValidateMinMaxValues(0, 100);
                }
                else if (nonNullableType == typeof(bool))
                {
                    // Booleans default to a 50% chance of true.
                    if (!_rndBoolPct.HasValue) _rndBoolPct = 50;
                }
                else if (nonNullableType.Name.StartsWith("ValueTuple`"))
                {
                    // We cannot have a min/max value on a tuple
                }
                else
                {
                    // Other primitives are picked by type code: integer and floating types default
                    // to 0 to 100, char to 65 to 90, and anything else throws.
                    switch (Type.GetTypeCode(nonNullableType))
                    {
                        case TypeCode.Boolean:
                        case TypeCode.Byte:
                        case TypeCode.SByte:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                        case TypeCode.Double:
                        case TypeCode.Single:
                            if (RndDoubleValues == null) ValidateMinMaxValues(0, 100);
                            break;

                        case TypeCode.Char:
                            if (RndDoubleValues == null) ValidateMinMaxValues(65, 90);
                            break;

                        default:
                            throw new NotImplementedException($"Randomization for type {ObjectUtility.GetCSharpTypeName(type, true)} has not been implemented.");
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the count range from whatever was set: a fixed count wins over both bounds, one
        /// bound gives a range one wide, and nothing set gives 1 to 10.
        /// </summary>
        private void ValidateMinMaxCounts()
        {
            // A fixed count of 3 sets both min and max count to 3.
            if (_rndFixedCount.HasValue)
                _rndMinCount = _rndMaxCount = _rndFixedCount.Value;
            else if (_rndMinCount.HasValue && _rndMaxCount.HasValue)
            {
                // Equal bounds are allowed; only min greater than max throws.
                if (_rndMinCount.Value > _rndMaxCount.Value)
                    throw new ArgumentException($"The max count is less than the min count for randomization parameter {RndName}");
            }
            else if (_rndMinCount.HasValue)
                _rndMaxCount = _rndMinCount.Value + 1;
            else if (_rndMaxCount.HasValue)
                _rndMinCount = _rndMaxCount.Value - 1;
            else
            {
                _rndMinCount = 1;
                _rndMaxCount = 10;
            }
        }

        /// <summary>
        /// Same rules as the count version, but for values, with caller-supplied defaults. Only min
        /// 5 gives max 6; only max 5 gives min 4.
        /// </summary>
        private void ValidateMinMaxValues(int defaultMin = 0, int defaultMax = 100)
        {
            if (_rndMinValue.HasValue && _rndMaxValue.HasValue)
            {
                if (_rndMinValue.Value > _rndMaxValue.Value)
                    throw new ArgumentException($"The max value is not greater than the min value for randomization parameter {RndName}");
            }
            else if (_rndMinValue.HasValue)
                _rndMaxValue = _rndMinValue.Value + 1;
            else if (_rndMaxValue.HasValue)
                _rndMinValue = _rndMaxValue.Value - 1;
            else
            {
                _rndMinValue = defaultMin;
                _rndMaxValue = defaultMax;
            }
        }

        /// <summary>
        /// Returns null when no override name is set, which callers can tell apart from the empty
        /// string returned when no matching method exists.
        /// </summary>
        internal string GetMonitorOverrideValue(object inst, Type type, object originalValue, MonitorFormat format, bool isPivoted)
        {
            if (string.IsNullOrEmpty(MonitorDisplayOverride))
                return null;

            // Note that for static methods we check the type that contains the member
            // while for the value we use the original object (for null check purposes).
            if (_monitorOverrideFunc == null) PopulateMonitorOverride(inst.GetType(), type);
            // The delegate is built once per attribute from the first instance's runtime type, and
            // later calls reuse it whatever their instance type.
            return _monitorOverrideFunc(inst, originalValue, format, isPivoted);
        }

        /// <summary>
        /// Searches objectType for a static method, public or not, named MonitorDisplayOverride,
        /// whose parameters are each one of value, format or isPivoted, and turns the first such
        /// overload into the cached delegate.
        /// </summary>
        private void PopulateMonitorOverride(Type objectType, Type type)
        {
            int count;
            int valuePosition = -1;
            int formatPosition = -1;
            int isPivotedPosition = -1;

            // Only static methods are fetched, so overrides declared as instance methods are never
            // found.
            var methods = objectType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            MethodInfo method = null;

            foreach (var methodInfo in methods)
            {
                if (methodInfo.Name != MonitorDisplayOverride)
                {
                    continue;
                }

                var parameters = methodInfo.GetParameters();
                var count1 = parameters.Length;
                // More than three parameters cannot all be drawn from the three recognised names.
                if (count1 > 3)
                {
                    continue;
                }

                var suitableOverload = true;
                for (int j = 0; j < count1; j++)
                {
                    var parameter = parameters[j];
                    // The value parameter only has to accept the member's type, so a parameter
                    // typed object matches any member.
                    if (parameter.Name == MonitorOverrideValueParameter && parameter.ParameterType.IsAssignableFrom(type))
                    {
                        valuePosition = j;
                    }
                    else if (parameter.Name == MonitorOverrideFormatParameter && parameter.ParameterType == typeof(MonitorFormat))
                    {
                        formatPosition = j;
                    }
                    else if (parameter.Name == MonitorOverrideIsPivotedParameter && parameter.ParameterType == typeof(bool))
                    {
                        isPivotedPosition = j;
                    }
                    else
                    {
                        // Any parameter with an unknown name or a wrong type rejects the whole
                        // overload.
                        suitableOverload = false;
                        break;
                    }
                }

                if (suitableOverload)
                {
                    method = methodInfo;
                    break;
                }
            }

            if (method == null)
            {
                // No matching method means every value displays as an empty string, and the search
                // is not repeated.
                _monitorOverrideFunc = (_, __, ___, ____) => string.Empty;
                return;
            }

            // Array size is the number of recognised parameters found, e.g. value and format give
            // 2.
            count = (valuePosition < 0 ? 0 : 1) + (formatPosition < 0 ? 0 : 1) + (isPivotedPosition < 0 ? 0 : 1);

            // Each argument goes in at the position where the matched method declared it, so
            // parameter order in the method does not matter.
            _monitorOverrideFunc = (inst, value, format, isPivoted) =>
            {
                // Fill in all the parameters
                var allParameters = new object[count];
                if (count > 0)
                {
                    allParameters[0] = value;
                    if (valuePosition >= 0)
                        allParameters[valuePosition] = value;

                    if (formatPosition >= 0)
                        allParameters[formatPosition] = format;

                    if (isPivotedPosition >= 0)
                        allParameters[isPivotedPosition] = isPivoted;
                }

                // The method's result is turned into a string with ToString; a null result stays
                // null.
                if (method.IsStatic)
                    return method.Invoke(null, allParameters)?.ToString();

                return method.Invoke(inst, allParameters)?.ToString();
            };
        }
    }
}
