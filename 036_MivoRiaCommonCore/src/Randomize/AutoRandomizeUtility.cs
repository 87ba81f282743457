using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;

namespace MivoRia.Common.Core.Randomize
{
	/// <summary>
	/// Fills objects with random values driven by AutoMemberAttribute metadata; named entries in
	/// the optional parameters dictionary override the attribute for a single member.
	/// </summary>
	public static class AutoRandomizeUtility
	{
		#region Suffixes

		/// <summary>
		/// Suffixes appended to a member's RndName to address its child parts, such as collection
		/// count, null chance, dictionary key and element value.
		/// </summary>
		public const string CountSuffix = "$Count";
		public const string HasValueSuffix = "$HasValue";
		public const string KeySuffix = "$Key";
		public const string ValueSuffix = "$Value";

		#endregion Suffixes

		#region Properties and Methods to Support GetVersion

		/// <summary>
		/// Caches per type, filled lazily and shared across threads. A null delegate is cached for
		/// a type with no usable version property, so the lookup never repeats for it.
		/// </summary>
		private static ConcurrentDictionary<Type, Func<object, byte>> _dictionaryVersionFunc = new ConcurrentDictionary<Type, Func<object, byte>>();
		private static ConcurrentDictionary<Type, PropertyInfo> _dictionaryPropertyInfo = new ConcurrentDictionary<Type, PropertyInfo>();

		/// <summary>
		/// Support method for use when reflection is not efficient enough.
		/// </summary>
		public static void RegisterVersionProperty(Type type, PropertyInfo versionProperty)
		{
			MethodInfo getMethodInfo = versionProperty?.GetGetMethod();
			Func<object, byte> func = null;
			if (getMethodInfo?.IsPublic == true && !getMethodInfo.IsStatic)
			{
				var instance = Expression.Parameter(typeof(object), "instance");
				// Reference types use TypeAs and value types use Convert, which unboxes them,
				// because TypeAs cannot target a non-nullable struct.
				Expression typedInstance = (!type.IsValueType) ? Expression.TypeAs(instance, type) : Expression.Convert(instance, type);
				func = Expression.Lambda<Func<object, byte>>(Expression.Call(typedInstance, getMethodInfo), instance).Compile();
			}

			// Both caches are always written, even when func is null, so GetVersion falls back to
			// zero instead of searching again.
			_dictionaryVersionFunc[type] = func;
			_dictionaryPropertyInfo[type] = versionProperty;
		}

		/// <summary>
		/// Get the version from the object using a delegate
		/// </summary>
		private static byte GetVersion(object parentObject)
		{
			if (!_dictionaryVersionFunc.TryGetValue(parentObject.GetType(), out var func))
			{
				PopulateVersionFunction(parentObject); // To handle dictionaries intially empty
				_dictionaryVersionFunc.TryGetValue(parentObject.GetType(), out func);
			}
			// A type without a version getter counts as version zero.
			return func != null ? func(parentObject) : (byte)0;
		}

		/// <summary>
		/// Get the version property from a dictionary
		/// </summary>
		private static PropertyInfo GetVersionProperty(object parentObject)
		{
			if (!_dictionaryPropertyInfo.TryGetValue(parentObject.GetType(), out var prop))
			{
				PopulateVersionFunction(parentObject); // To handle dictionaries intially empty
				_dictionaryPropertyInfo.TryGetValue(parentObject.GetType(), out prop);
			}
			return prop;
		}

		private static void PopulateVersionFunction(object parentObject)
		{
			var type = parentObject.GetType();

			var baseType = type.BaseType;
			PropertyInfo versionProperty;
			// Subclasses of the versioned base types use their public Version property. Other
			// types pick a declared public byte property whose name contains "Version".
			if (baseType == typeof(BaseVersionedData) || baseType == typeof(BaseVersionedDataAutoMember))
			{
				versionProperty = type.GetProperty("Version", BindingFlags.Instance | BindingFlags.Public);
			}
			else
			{
				versionProperty = type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
					.Select(p =>
					{
						bool isVersion = p.PropertyType == typeof(byte) && p.Name.Contains("Version") && p.GetGetMethod().IsPublic;
						bool hasAutoMember = false;
						try
						{
							// Attribute lookup failures are swallowed so that one bad property
							// cannot stop version detection.
							hasAutoMember = isVersion && p.GetCustomAttribute<AutoMemberAttribute>() != null;
						}
						catch
						{
						}
						return (isVersion, hasAutoMember, p);
					})
					.Where((tuple) => tuple.isVersion)
					.OrderByDescending((tuple) => tuple.hasAutoMember)
					.ThenByDescending((tuple) => tuple.p.Name)
					.Select((tuple) => tuple.p)
					.FirstOrDefault();
			}

			RegisterVersionProperty(type, versionProperty);
		}

		#endregion Properties and Methods to Support GetVersion

		#region Properties and Methods to Support GetDefaultValue

		private static ConcurrentDictionary<Type, object> _dictionaryDefaultValue = new ConcurrentDictionary<Type, object>();

		/// <summary>
		/// The value is cached per type, so each struct is boxed once. Callers share that boxed
		/// instance.
		/// </summary>
		public static object GetDefaultValue(Type type) =>
			_dictionaryDefaultValue.GetOrAdd(type, (t) => t.IsValueType ? Activator.CreateInstance(type) : null);

		#endregion Properties and Methods to Support GetDefaultValue

		#region Properties and Methods to Support Randomize

		/// <summary>
		/// Randomize the parent object. Relies on the AutoMemberAttribute to indicate randomization requirements for serialized parent properties.
		/// </summary>
		/// <param name="parent">Parent object</param>
		/// <param name="parameters">(Optional) Additional randomization requirements</param>
		/// <remarks>Skips member with a $ in it's Randomize Attribute, because it is handled differently</remarks>
		public static void Randomize(object parent, IDictionary<string, RandomizeParameter> parameters = null)
		{
			var type = parent.GetType();

			var versionProperty = GetVersionProperty(parent);

			bool versionHasRndAttribute = false;

			// An override for the version member is keyed by "TypeName.VersionPropertyName".
			if (parameters != null && versionProperty != null)
			{
				var parameterName = ObjectUtility.GetCSharpTypeName(type, true) + "." + versionProperty.Name;
				versionHasRndAttribute = parameters.ContainsKey(parameterName);
			}

			List<(ReflectionMemberInfo, AutoMemberAttribute, AutoMemberAttribute[])> orderedMembers = versionHasRndAttribute ? new List<(ReflectionMemberInfo, AutoMemberAttribute, AutoMemberAttribute[])>() : null;

			var members = ReflectionUtility.GetMembers(parent);
			foreach (var member in members)
			{
				var customAttributes = member.GetCustomAttributes<AutoMemberAttribute>();
				// The main attribute is the first one whose RndName has no '$'. Attributes with
				// '$' describe child parts such as counts, keys and values.
				var mainAttribute = Array.Find(customAttributes, (a) => a.RndName?.Contains('$') != true);

				if (mainAttribute?.DoRandomize != true)
					continue;

				// If the user has specified a randomization requirement for the version
				// then we need to randomize the version *first*, so that we know which attributes apply
				// Otherwise, we can randomize in natural order
				if (!versionHasRndAttribute || member.PropertyInfo == versionProperty)
				{
					RandomizeMember(parent, member, mainAttribute, customAttributes, parameters, member.PropertyInfo == versionProperty);
				}
				else
				{
					orderedMembers.Add((member, mainAttribute, customAttributes));
				}
			}

			if (0 < (orderedMembers?.Count ?? 0))
			{
				foreach (var member in orderedMembers)
				{
					RandomizeMember(parent, member.Item1, member.Item2, member.Item3, parameters, false);
				}
			}
		}

		private static void RandomizeMember(object parent, ReflectionMemberInfo member, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, bool isVersion)
		{
			string typeName;

			if (isVersion)
			{
				typeName = ObjectUtility.GetCSharpTypeName(parent.GetType(), true);
			}
			else
			{
				// A public static ClassName field on the declaring type replaces the type name in
				// the parameter key. If it is missing or empty, the C# type name is used.
				var field = member.DeclaringType.GetField("ClassName", BindingFlags.Static | BindingFlags.Public);
				typeName = field != null ? field.GetValue(null)?.ToString() : null;
				if (string.IsNullOrEmpty(typeName))
					typeName = ObjectUtility.GetCSharpTypeName(member.DeclaringType, true);
			}

			// Parameter keys take the form "TypeName.MemberName", for example "Order.Items$Count"
			// for a count child.
			member.SetValue(parent, RandomizeMember(member.MemberType, typeName + "." + member.Name, mainAttribute, childAttributes, parameters, parent));
		}

		/// <summary>
		/// Use the type and the attribute meta data to create a randomized value
		/// </summary>
		/// <remarks>If the attribute marks the value as not randomized then a deterministic (non-random) value is created and returned</remarks>
		private static object RandomizeMember(Type type, string name, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, object parentObject)
		{
			// allow this to run for Nullable struct types
			var underlyingType = Nullable.GetUnderlyingType(type);
			// Nullable<T> is unwrapped so that T chooses the generator while null stays possible.
			var actualType = underlyingType ?? type;

			// if underlyingType is null, then type is a class or a non-nullable struct
			bool canBeReferenceType = underlyingType != null || type.IsClass;

			mainAttribute.SetupRandomization(name, type, parentObject); // Allow name or attribute to change

			RandomizeParameter rndParm;

			object randomValue;

			// FYI - One of the ways that we detect version change is if the user has overridden the way a type is randomized
			// In such a case we want to randomize that item but do nothing else with the current item or its sub-items...
			if (mainAttribute.Version > 0 && mainAttribute.Version > GetVersion(parentObject))
				randomValue = GetDefaultValue(type);

			// Could be a random atom, or it could be a random IRandomize object
			else if (canBeReferenceType && !RandomizeUtility.RandomBoolean(parameters, new BooleanRandomizeParameter(name + HasValueSuffix, mainAttribute.RndHasValuePercentage)))
			{
				randomValue = null;
			}
			else if (typeof(IRandomize).IsAssignableFrom(type))
			{
				var t = Activator.CreateInstance(type);
				// Calls the public Randomize overload that takes the parameters dictionary. If no
				// such overload exists, Find returns null and the Invoke call throws.
				Array.Find(type.GetMethods(), mi => mi.Name == "Randomize" && mi.GetParameters() is ParameterInfo[] piArray && piArray.Length == 1 && piArray[0].ParameterType == typeof(IDictionary<string, RandomizeParameter>)).Invoke(t, new object[] { parameters });
				randomValue = t;
			}
			else
			{
				// Particular random object type will be handled if needed (classes) or future (structs)
				if (type.IsClass)
				{
					// Specific Random object encoding for class objects

					if (type == typeof(string))
					{
						// Random specific strings

						if (mainAttribute.RndStringValues != null)
							rndParm = new RandomizeParameter(name, mainAttribute.RndStringValues);
						else if (mainAttribute.RndAllowedCharacters != null)
							rndParm = new RandomizeParameter(name, mainAttribute.RndAllowedCharacters, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);
						else if (mainAttribute.RndString == RandomizeStringCase.Mixed || mainAttribute.RndString == RandomizeStringCase.Lower || mainAttribute.RndString == RandomizeStringCase.Upper)
							rndParm = new AlphaNumericStringRandomizeParameter(name, mainAttribute.RndString, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);
						else
							rndParm = new EnglishStringRandomizeParameter(name, mainAttribute.RndString, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);

						randomValue = RandomizeUtility.RandomString(parameters, rndParm);
					}
					else if (type == typeof(IPAddress))
					{
						randomValue = RandomizeUtility.RandomIPAddress(false);
					}
					else if (type.IsArray || typeof(IList).IsAssignableFrom(type)
						|| (type.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(type.GetGenericTypeDefinition().MakeGenericType(typeof(object))))) // Works for all array, list, collection types
					{
						var rndPrfx_Value = mainAttribute.RndName + ValueSuffix;
						var rndPrfx_Count = mainAttribute.RndName + CountSuffix;
						// A missing value child attribute falls back to a default attribute, while
						// a missing count child leaves attrCount null.
						var attrValue = FindChildAttribute(rndPrfx_Value, childAttributes) ?? new AutoMemberAttribute();
						var attrCount = FindChildAttribute(rndPrfx_Count, childAttributes);

						int count;
						if (attrCount != null) // Use specific count, if non-random
						{
							count = Convert.ToInt32(RandomizeMember(typeof(int), rndPrfx_Count, attrCount, childAttributes, parameters, parentObject));
						}
						else // Or derive count from size attribute
						{
							// A positive RndFixedCount pins the count. Otherwise the count is
							// drawn from RndMinCount to RndMaxCount.
							if (mainAttribute.RndFixedCount > 0)
								rndParm = new RandomizeParameter(name + CountSuffix, new long[] { mainAttribute.RndFixedCount });
							else
								rndParm = new RandomizeParameter(name + CountSuffix, (long)mainAttribute.RndMinCount, (long)mainAttribute.RndMaxCount);

							count = RandomizeUtility.RandomInt(parameters, rndParm);
						}

						if (type.IsArray)
						{
							var elemType = type.GetElementType();
							// Arrays need their length when they are created, so the count is
							// drawn before the elements.
							var array = (Array)Activator.CreateInstance(type, new object[] { count });
							for (int i = 0; i < count; i++)
								array.SetValue(RandomizeMember(elemType, rndPrfx_Value, attrValue, childAttributes, parameters, parentObject), i);
							randomValue = array;
						}
						else if (typeof(IList).IsAssignableFrom(type))
						{
							// Assumes a generic list. A non-generic IList has no type arguments,
							// so the index would fail.
							var elemType = type.GenericTypeArguments[0];
							var list = Activator.CreateInstance(type) as IList;
							for (int i = 0; i < count; i++)
								list.Add(RandomizeMember(elemType, rndPrfx_Value, attrValue, childAttributes, parameters, parentObject));
							randomValue = list;
						}
						else
						{
							var coll = Activator.CreateInstance(type);
							var elemType = type.GenericTypeArguments[0];
							// Uses reflection to find Add, because the generic ICollection<T>
							// cannot be called through object.
							var method = type.GetMethod("Add");
							for (int i = 0; i < count; i++)
								method.Invoke(coll, new object[] { RandomizeMember(elemType, rndPrfx_Value, attrValue, childAttributes, parameters, parentObject) });
							randomValue = coll;
						}
					}
					else if (typeof(IDictionary).IsAssignableFrom(type))
					{
						var typeKey = type.GenericTypeArguments[0];
						var typeVal = type.GenericTypeArguments[1];
						var rndPrfx_Key = mainAttribute.RndName + KeySuffix;
						var rndPrfx_Value = mainAttribute.RndName + ValueSuffix;
						var rndPrfx_Count = mainAttribute.RndName + CountSuffix;
						var attrKey = FindChildAttribute(rndPrfx_Key, childAttributes) ?? new AutoMemberAttribute();
						var attrValue = FindChildAttribute(rndPrfx_Value, childAttributes) ?? new AutoMemberAttribute();
						var attrCount = FindChildAttribute(rndPrfx_Count, childAttributes);

						var dict = Activator.CreateInstance(type) as IDictionary;

						int count;
						if (attrCount != null) // Use specific count, if non-random
						{
							count = Convert.ToInt32(RandomizeMember(typeof(int), rndPrfx_Count, attrCount, childAttributes, parameters, parentObject));
						}
						else // Or derive count from size attribute
						{
							if (mainAttribute.RndFixedCount > 0)
								rndParm = new RandomizeParameter(name + CountSuffix, new long[] { mainAttribute.RndFixedCount });
							else
								rndParm = new RandomizeParameter(name + CountSuffix, (long)mainAttribute.RndMinCount, (long)mainAttribute.RndMaxCount);

							count = RandomizeUtility.RandomInt(parameters, rndParm);
						}

						// We want to handle objects with IKey (interface) as a special case. In these cases we use the object's key property (when available)
						// as the key in the dictionary, ignoring any child attribute that may be specified for the key. This logic is important to 
						// ensure serialization roundtrip tests for these cases pass.
						PropertyInfo keyProp = null;
						// When the value implements IKey, its own Key becomes the dictionary key,
						// so that the key and the value agree.
						if (typeof(IKey).IsAssignableFrom(typeVal))
							keyProp = typeVal.GetProperty(nameof(IKey.Key), BindingFlags.Instance | BindingFlags.Public);

						// Prevent value-generated IKeys become null, by ensuring the RndHasValuePercentage is set to 100
						attrKey.RndHasValuePercentage = 100;

						for (int i = 0; i < count; i++)
						{
							var dictValue = RandomizeMember(typeVal, rndPrfx_Value, attrValue, childAttributes, parameters, parentObject);
							object dictKey;
							bool succeeded = false;

							if (keyProp != null && dictValue != null)
							{
								dictKey = keyProp.GetValue(dictValue);

								try
								{
									// The indexer overwrites on a duplicate key, so the dictionary
									// can end up with fewer than count entries.
									dict[dictKey] = dictValue;
									succeeded = true;
								}
								catch
								{
									// Allow a key generation failure and try the backup method (below)
								}
							}

							if (!succeeded)
							{
								dictKey = RandomizeMember(typeKey, rndPrfx_Key, attrKey, childAttributes, parameters, parentObject);
								dict[dictKey] = dictValue;
							}
						}
						randomValue = dict;
					}
					else
					{
						throw new NotImplementedException("Randomization for type " + type.Name + " has not been implemented.");
					}
				}
				else if (TryHandleValueTuple(actualType, mainAttribute, childAttributes, parameters, parentObject, out var tupleValue))
				{
					randomValue = tupleValue;
				}
				else
				{
					// structs are primitives, which are handled as follows

					// We use attribute-based randomizers so that we can inject randomization on a per-object basis
					// We also use shared state for randomizers so that all values of a specific type are the same value

					if (actualType == typeof(bool))
					{
						rndParm = new BooleanRandomizeParameter(name, mainAttribute.RndBoolPercentage);
						randomValue = RandomizeUtility.RandomBoolean(parameters, rndParm);
					}
					else
					{
						if (mainAttribute.RndDoubleValues != null)
							rndParm = new RandomizeParameter(name, mainAttribute.RndDoubleValues);
						else
							rndParm = new RandomizeParameter(name, mainAttribute.RndMinValue, mainAttribute.RndMaxValue);

						var typeCode = Type.GetTypeCode(actualType);

						switch (typeCode)
						{
							case TypeCode.Byte:
								randomValue = RandomizeUtility.RandomByte(parameters, rndParm);
								break;

							case TypeCode.Char:
								randomValue = (char)RandomizeUtility.RandomShort(parameters, rndParm);
								break;

							case TypeCode.DateTime:
								// The random integer counts minutes back from now in UTC. For
								// example, 90 gives a time 1.5 hours ago.
								randomValue = DateTime.UtcNow.AddMinutes(-RandomizeUtility.RandomInt(parameters, rndParm));
								break;

							case TypeCode.Double:
								randomValue = RandomizeUtility.RandomDouble(parameters, rndParm);
								break;

							case TypeCode.Int16:
								randomValue = RandomizeUtility.RandomShort(parameters, rndParm);
								break;

							case TypeCode.Int32:
								randomValue = RandomizeUtility.RandomInt(parameters, rndParm);
								break;

							case TypeCode.Int64:
								randomValue = RandomizeUtility.RandomLong(parameters, rndParm);
								break;

							case TypeCode.SByte:
								randomValue = RandomizeUtility.RandomSByte(parameters, rndParm);
								break;

							case TypeCode.Single:
								randomValue = RandomizeUtility.RandomFloat(parameters, rndParm);
								break;

							case TypeCode.UInt16:
								randomValue = RandomizeUtility.RandomUShort(parameters, rndParm);
								break;

							case TypeCode.UInt32:
								randomValue = RandomizeUtility.RandomUInt(parameters, rndParm);
								break;

							case TypeCode.UInt64:
								randomValue = RandomizeUtility.RandomULong(parameters, rndParm);
								break;

							default:
								if (actualType == typeof(TimeSpan))
								{
									// The random integer counts minutes. For example, 90 gives
									// 01:30:00.
									randomValue = new TimeSpan(0, RandomizeUtility.RandomInt(parameters, rndParm), 0);
								}
								else if (actualType == typeof(IPAddressStruct))
								{
									randomValue = RandomizeUtility.RandomIPAddressStruct(false);
								}
								else
								{
									throw new NotImplementedException("Randomization for type " + type.Name + " has not been implemented.");
								}
								break;
						}

						if (randomValue == null)
						{
							// Can happen for nullable types
							randomValue = null;
						}
						else if (actualType.IsEnum)
						{
							// Enums are drawn as their underlying integer and then converted back
							// to the enum type.
							randomValue = Enum.ToObject(actualType, randomValue);
						}
						else
						{
							// This keeps the randomized value without underlying type (randomValue is already of underlying type)
						}
					}
				}
			}

			return randomValue;
		}

		/// <summary>
		/// Looks for a possibly matching AutoMember attribute in the list using the name
		/// </summary>
		private static AutoMemberAttribute FindChildAttribute(string rndName, AutoMemberAttribute[] childAttributes)
		{
			// First check for an attribute child specifically matching the name
			var attr = Array.Find(childAttributes, (a) => a.RndName == rndName);
			if (attr != null)
				return attr;

			var nextIndex = rndName.IndexOf('$');
			// A '$' at index 0 is skipped, because the suffix would be the whole name.
			if (nextIndex > 0)
			{
				rndName = rndName.Substring(nextIndex);
				attr = Array.Find(childAttributes, (a) => a.RndName == rndName);
				if (attr != null)
					return attr;
			}

			// Default to null
			return null;
		}

		private static bool TryHandleValueTuple(Type type, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, object parentObject, out object tupleValue)
		{
			tupleValue = null;

			// Matches System.ValueTuple types by name.
			if (!type.Name.StartsWith("ValueTuple`"))
				return false;

			// We go ahead and initialize tupleValue because we expect success if we got here
			tupleValue = Activator.CreateInstance(type);

			// No encoding required - use reflection from tuple fields
			foreach (var tupleItem in type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where((f) => f.Name.StartsWith("Item")))
			{
				// Each item is named "RndName$ItemN", for example "Pair$Item1". Items past seven
				// live in Rest, which this filter does not cover.
				var tupleItemRndName = mainAttribute.RndName + "$" + tupleItem.Name;
				var tupleItemAttribute = FindChildAttribute(tupleItemRndName, childAttributes) ?? new AutoMemberAttribute();

				var itemValue = RandomizeMember(tupleItem.FieldType, tupleItemRndName, tupleItemAttribute, childAttributes, parameters, parentObject);
				// SetValue on the boxed tuple changes that boxed copy, and that copy is what is
				// returned.
				tupleItem.SetValue(tupleValue, itemValue);
			}

			return true;
		}

		#endregion Properties and Methods to Support Randomize
	}
}
