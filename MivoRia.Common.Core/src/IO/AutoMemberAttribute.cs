/*
 * Attribute that configures how a field or property is randomized, cleared, cloned, compared and
 * shown in monitor output, and that fills in randomization defaults by inspecting the member's
 * type. Settings are kept in nullable fields so an explicitly set zero can be told apart from an
 * unset value, while the public properties report 0 when unset. SetupRandomization derives
 * type-specific defaults into those fields once per attribute instance, or throws for types it
 * does not handle. GetMonitorOverrideValue finds, on first use, a public method named by
 * MonitorDisplayOverride and caches a delegate that calls it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=true)]
	public class AutoMemberAttribute : Attribute
	{
		private const string VersionRandomizationName = ".Version";
		private const string MonitorOverrideValueParameter = "value";
		private const string MonitorOverrideFormatParameter = "format";
		private const string MonitorOverrideIsPivotedParameter = "isPivoted";
		/// <summary>
		/// Makes setup run once per attribute instance; later calls with a different name, type or
		/// parent are ignored.
		/// </summary>
		private bool _isSetup;

		/// <summary>
		/// Tri-state: when unset, the public getter reports false, but neither
		/// DoMonitorPivotedAlways nor DoMonitorPivotedNever is true.
		/// </summary>
		private bool? _doMonitorPivoted;
		
		private Func<object, object, MonitorFormat, bool, string> _monitorOverrideFunc;

		/// <summary>
		/// Null means not configured, which setup uses to decide whether to apply a default or
		/// check a range.
		/// </summary>
		private int? _rndBoolPct;
		private int? _rndFixedCount;
		private int? _rndMaxCount;
		private int? _rndMinCount;
		private int? _rndHasValuePct;
		private long? _rndMaxValue;
		private long? _rndMinValue;

		public int MaxArrayItems { get; set; } = 100;

		public char[] RndAllowedCharacters { get; set; }

		public int RndBoolPercentage
		{
			get => _rndBoolPct ?? default;
			set => _rndBoolPct = value;
		}
		
		public double[] RndDoubleValues { get; set; }

		public int RndMaxCount
		{
			get => _rndMaxCount ?? default;
			set => _rndMaxCount = value;
		}
		
		public int RndMinCount
		{
			get => _rndMinCount ?? default;
			set => _rndMinCount = value;
		}
		
		public int RndFixedCount
		{
			get => _rndFixedCount ?? default;
			set => _rndFixedCount = value;
		}
		
		public int RndHasValuePercentage
		{
			get => _rndHasValuePct ?? default;
			set => _rndHasValuePct = value;
		}
		
		public long RndMaxValue
		{
			get => _rndMaxValue ?? default;
			set => _rndMaxValue = value;
		}
		
		public long RndMinValue
		{
			get => _rndMinValue ?? default;
			set => _rndMinValue = value;
		}

		public RandomizeStringCase RndString { get; set; }
		public string RndName { get; set; }
		public string[] RndStringValues { get; set; }

		public bool DoClear { get; set; } = true;
		public bool DoClone { get; set; } = true;
		public bool DoEquals { get; set; } = true;
		public bool DoEqualsApproximate { get; set; }

		public bool DoMonitor { get; set; } = true;

		public bool DoMonitorPivoted
		{
			get => _doMonitorPivoted ?? false;
			set => _doMonitorPivoted = value;
		}

		public string MonitorDisplayOverride { get; set; }

		public bool DoRandomize { get; set; } = true;

		public DateTimeUtility.Format TimestampFormat { get; set; } = DateTimeUtility.Format.MMDDYYYYHHMISS;
		public byte Version { get; set; }

		internal bool DoMonitorPivotedAlways => _doMonitorPivoted == true;

		internal bool DoMonitorPivotedNever => _doMonitorPivoted == false;

		public void SetupRandomization(string name, Type type, object parentObject)
		{
			if (_isSetup)
			{
				return;
			}

			SetupRandomizationPrivate(name, type, parentObject);
			_isSetup = true;
		}

		private void SetupRandomizationPrivate(string name, Type type, object parentObject)
		{
			// Yields the underlying type for Nullable<T>, the type itself for classes, and null
			// for plain value types. For example int? gives int, string gives string, int gives
			// null.
			var nullable = Nullable.GetUnderlyingType(type) ?? (type.IsClass ? type : null);
			var isNullableOrRefType = nullable != null;
			var typeOrUnderlyingType = nullable ?? type;
			// A name beginning with '$' is replaced by the member name, as is a missing one.
			if (RndName == null || RndName[0] == '$')
			{
				RndName = name;
			}

			// Nullable and reference members default to a 50 percent chance of having a value.
			if (isNullableOrRefType && _rndHasValuePct == null)
			{
				_rndHasValuePct = 50;
			}
			
			// Types that randomize themselves get only the name and has-value defaults.
			if (typeof(IRandomize).IsAssignableFrom(type))
			{
				return;
			}

			if (type.IsClass)
			{
				if (type == typeof(string))
				{
					// Strings without a fixed value list get count defaults; with a list, nothing
					// more is set.
					if (RndStringValues == null)
					{
						ValidateMinMaxCounts();
						return;
					}
				}
				else if (type.IsArray || 
				         typeof(IDictionary).IsAssignableFrom(type) ||
				         typeof(IList).IsAssignableFrom(type) ||
				         (type.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(type.GetGenericTypeDefinition().MakeGenericType(typeof(object)))))
				{
					ValidateMinMaxCounts();
					return;
				}
				else if (type != typeof(IPAddress))
				{
					// IPAddress passes with no further setup; any other class is rejected here.
					throw new NotImplementedException($"Randomization for type {ObjectUtility.GetCSharpTypeName(type, true)} has not been implemented.");
				}
			}
			else if (typeOrUnderlyingType.IsEnum)
			{
				if (RndDoubleValues != null)
				{
					return;
				}

				var values = Enum.GetValues(typeOrUnderlyingType);
				if (values.GetLength(0) == 0)
				{
					// We actually want to return nothing, but RND requires either a double value or random min/max value (where the interface for int is long so it could return any valid value).
					_rndMinValue = 0;
					_rndMaxValue = 1;
					return;
				}

				// Flags enums get a numeric range so combined values can be produced rather than a
				// fixed list.
				if (Attribute.GetCustomAttribute(typeOrUnderlyingType, typeof (FlagsAttribute)) != null)
				{
					if (_rndMinValue != null && _rndMaxValue != null)
					{
						return;
					}

					// Finds the largest value and the smallest positive value, the latter only if
					// no minimum was given.
					long? maxValue = null;
					foreach (var value in values)
					{
						var intValue = Convert.ToInt64(value);
						if (maxValue == null || intValue > maxValue)
						{
							maxValue = intValue;
						}
						
						if (intValue > 0 && (_rndMinValue == null || intValue < _rndMinValue))
						{
							_rndMinValue = intValue;
						}
					}

					if (_rndMaxValue == null)
					{
						// For flags 1, 2 and 4, maxValue is 4 and the minimum is 1, so the maximum
						// becomes 2*4-1 = 7, the value with every flag set.
						_rndMaxValue = 2 * maxValue!.Value - _rndMinValue;
					}
				}
				else
				{
					var doubleValues = new List<double>();
					foreach (var value in values)
					{
						doubleValues.Add(Convert.ToDouble(value));
					}

					IEnumerable<double> rndDoubleValues = doubleValues;
					// A configured range filters the enum values to [min, max). Values 0 to 3 with
					// min 1 and max 3 leave 1 and 2; if the filter leaves nothing, the full list
					// is kept.
					if (_rndMinValue != null || _rndMaxValue != null)
					{
						var filteredValues = doubleValues.Where(x => (_rndMinValue == null || x >= _rndMinValue.Value) && (_rndMaxValue == null || x < _rndMaxValue.Value));
						if (filteredValues.Any())
						{
							rndDoubleValues = filteredValues;
						}
					}

					RndDoubleValues = rndDoubleValues.ToArray();
				}

				return;
			}
			else
			{
				// A member named ending in ".Version" on versioned data is pinned to the parent's
				// current version unless min, max and the value list are all set.
				if ((_rndMinValue == null || _rndMaxValue == null || RndDoubleValues == null) && 
				    parentObject is BaseVersionedData bvd && name.EndsWith(VersionRandomizationName))
				{
					RndDoubleValues = new double[] {bvd.CurrentVersion};
					return;
				}

				if (typeOrUnderlyingType == typeof(DateTime) ||
				    typeOrUnderlyingType == typeof(TimeSpan) ||
				    typeOrUnderlyingType == typeof(IPAddressStruct))
				{
					if (RndDoubleValues == null)
					{
						ValidateMinMaxValues();
						return;
					}
				}
				else if (typeOrUnderlyingType == typeof(bool))
				{
					// Booleans default to a 50 percent true rate.
					if (_rndBoolPct == null)
					{
						_rndBoolPct = 50;
						return;
					}
				}
				else if (!typeOrUnderlyingType.Name.StartsWith("ValueTuple`"))
				{
					switch (Type.GetTypeCode(typeOrUnderlyingType))
					{
						case TypeCode.Boolean:
						case TypeCode.SByte:
						case TypeCode.Byte:
						case TypeCode.Int16:
						case TypeCode.UInt16:
						case TypeCode.Int32:
						case TypeCode.UInt32:
						case TypeCode.Int64:
						case TypeCode.UInt64:
						case TypeCode.Single:
						case TypeCode.Double:
							if (RndDoubleValues == null)
							{
								ValidateMinMaxValues();
								return;
							}
							break;
						case TypeCode.Char:
							if (RndDoubleValues == null)
							{
								// Characters default to the range 65 to 90 instead of 0 to 100.
								ValidateMinMaxValues(65, 90);
								return;
							}
							break;
						default:
							// Decimal and other type codes not listed are rejected.
							throw new NotImplementedException($"Randomization for type {ObjectUtility.GetCSharpTypeName(type, true)} has not been implemented.");
					}
				}
			}
		}
		
		private void ValidateMinMaxCounts()
		{
			// A fixed count overrides both min and max.
			if (_rndFixedCount != null)
			{
				_rndMinCount = _rndFixedCount;
				_rndMaxCount = _rndFixedCount;
				return;				
			}

			if (_rndMinCount != null && _rndMaxCount != null)
			{
				if (_rndMinCount > _rndMaxCount)
				{
					throw new ArgumentException($"The max count is less than the min count for randomization parameter {RndName}");
				}

				return;
			}

			// With only a minimum, the maximum is one more: RndMinCount = 3 gives 3 to 4.
			if (_rndMinCount != null)
			{
				_rndMaxCount = _rndMinCount.Value + 1;
				return;
			}
			
			if (_rndMaxCount != null)
			{
				_rndMinCount = _rndMaxCount.Value - 1;
				return;
			}
			
			// With neither set, counts default to 1 through 10.
			_rndMinCount = 1;
			_rndMaxCount = 10;
		}
		
		private void ValidateMinMaxValues(int defaultMin = 0, int defaultMax = 100)
		{
			// Equal min and max pass; only a minimum above the maximum throws.
			if (_rndMinValue != null && _rndMaxValue != null)
			{
				if (_rndMinValue > _rndMaxValue)
				{
					throw new ArgumentException($"The max value is not greater than the min value for randomization parameter {RndName}");
				}

				return;
			}

			if (_rndMinValue != null)
			{
				_rndMaxValue = _rndMinValue.Value + 1;
				return;
			}
			
			if (_rndMaxValue != null)
			{
				_rndMinValue = _rndMaxValue.Value - 1;
				return;
			}
			
			_rndMinValue = defaultMin;
			_rndMaxValue = defaultMax;
		}

		internal string GetMonitorOverrideValue(object inst, Type type, object originalValue, MonitorFormat format, bool isPivoted)
		{
			// Returns null, not an empty string, when no override is configured, so callers can
			// tell the two apart.
			if (string.IsNullOrEmpty(MonitorDisplayOverride))
			{
				return null;
			}

			if (_monitorOverrideFunc == null)
			{
				// Resolved against the runtime type of the first instance seen; that delegate is
				// reused for all later calls on this attribute.
				PopulateMonitorOverride(inst.GetType(), type);
			}

			return _monitorOverrideFunc.Invoke(inst, originalValue, format, isPivoted);
		}

		private void PopulateMonitorOverride(Type objectType, Type type)
		{
			var valuePosition = -1;
			var formatPosition = -1;
			var isPivotedPosition = -1;
			// Public static and instance methods are both candidates; the first one whose
			// parameters fit wins.
			var methods = objectType.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);
			MethodInfo method = null;
			foreach (var m in methods)
			{
				if (m.Name != MonitorDisplayOverride)
				{
					continue;
				}

				var parameters = m.GetParameters();
				var parameterCount = parameters.Length;
				// Each parameter must match by both name and type, and any parameter that fits no
				// role rejects the method.
				if (parameterCount > 3)
				{
					continue;
				}

				var goodOverride = true;
				for (var i = 0; i < parameterCount; i++)
				{
					var parameter = parameters[i];
					// The member type must be assignable to the parameter, so a parameter of type
					// object accepts any member.
					if (parameter.Name == MonitorOverrideValueParameter && parameter.ParameterType.IsAssignableFrom(type))
					{
						valuePosition = i;
					}
					else if (parameter.Name == MonitorOverrideFormatParameter && parameter.ParameterType == typeof(MonitorFormat))
					{
						formatPosition = i;
					}
					else if (parameter.Name == MonitorOverrideIsPivotedParameter && parameter.ParameterType == typeof(bool))
					{
						isPivotedPosition = i;
					}
					else
					{
						goodOverride = false;
						break;
					}
				}

				if (goodOverride)
				{
					method = m;
					break;
				}
			}

			if (method == null)
			{
				// A configured name with no matching method yields an empty string rather than
				// null.
				_monitorOverrideFunc = (_, __, ___, ____) => string.Empty;
				return;
			}

			 // Number of recognized parameters, used as the argument array length.
			 var count = (valuePosition < 0 ? 0 : 1) + (formatPosition < 0 ? 0 : 1) + (isPivotedPosition < 0 ? 0 : 1);
			 _monitorOverrideFunc = (inst, value, format, isPivoted) =>
			 {
				 // For a method Show(MonitorFormat format, object value), formatPosition is 0,
				 // valuePosition is 1 and count is 2, so args becomes [format, value].
				 var args = new object[count];
				 if (count > 0)
				 {
					 // Sets the first slot to the value before the positioned writes below
					 // overwrite it.
					 args[0] = value;
					 if (valuePosition >= 0)
					 {
						 args[valuePosition] = value;
					 }

					 if (formatPosition >= 0)
					 {
						 args[formatPosition] = format;
					 }

					 if (isPivotedPosition >= 0)
					 {
						 args[isPivotedPosition] = isPivoted;
					 }
				 }

				 // Static methods are invoked with no target; a null return gives a null string.
				 return method.IsStatic
					 ? method.Invoke(null, args)?.ToString()
					 : method.Invoke(inst, args)?.ToString();
			 };
		}
	}
}
