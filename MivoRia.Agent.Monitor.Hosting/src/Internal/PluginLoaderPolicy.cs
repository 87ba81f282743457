/*
 * Sets the native library file name prefix and extension for the current platform, taking defaults
 * from the nested Default tables before the base policy populates its properties. Each property's
 * default is found through reflection by matching the property name to a Default field of the same
 * name.
 */
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
	internal class PluginLoaderPolicy : Policy, IPluginLoaderPolicy
	{
		#region Default settings
		private static class Default
		{
			public static readonly IReadOnlyDictionary<PlatformType, string> LibraryNameExtension = new Dictionary<PlatformType, string>
			{
				{ PlatformType.Linux, ".so" },
				{ PlatformType.MacOS, ".dylib"},
				{ PlatformType.Windows, ".dll"},
			};
			public static readonly IReadOnlyDictionary<PlatformType, string> LibraryNamePrefix = new Dictionary<PlatformType, string>
			{
				{ PlatformType.Linux, "lib" },
				{ PlatformType.MacOS, "lib"},
				{ PlatformType.Windows, string.Empty},
			};
		}
		#endregion

		public PluginLoaderPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IOperatingSystemInfo osInfo)
			: base(systemPolicy, policyDictionary, null)
		{
			if (osInfo == null)
				throw new ArgumentNullException(nameof(osInfo));
			// Defaults are assigned before PopulateProperties so they are in place when the base
			// policy runs; on Linux the pair becomes "lib" and ".so", on Windows an empty prefix
			// and ".dll".
			AssignPlatformPropertyDefaultValue(osInfo.TypeId, nameof(LibraryNameExtension));
			AssignPlatformPropertyDefaultValue(osInfo.TypeId, nameof(LibraryNamePrefix));
			base.PopulateProperties();
		}

		public string LibraryNameExtension { get; protected set; }
		public string LibraryNamePrefix { get; protected set; }

		/// <summary>
		/// Looks up the Default field named like the property and checks that it is an
		/// IReadOnlyDictionary keyed by PlatformType whose values have the property's type. It then
		/// calls TryGetValue by reflection; the out value lands in parameters[1] and is assigned to
		/// the property.
		/// </summary>
		protected void AssignPlatformPropertyDefaultValue(PlatformType platformId, string propertyName)
		{
			PropertyInfo propInfo = GetType().GetProperty(propertyName);
			Type propType = propInfo.PropertyType;
			Type dfType = GetType().GetNestedType("Default", BindingFlags.Static | BindingFlags.NonPublic);
			FieldInfo dfPropInfo = dfType.GetField(propertyName, BindingFlags.Static | BindingFlags.Public);
			var defaultValue = dfPropInfo.GetValue(null);
			Type expectedType = typeof(IReadOnlyDictionary<,>).MakeGenericType(typeof(PlatformType), propType);
			if (expectedType.IsAssignableFrom(dfPropInfo.FieldType) == false)
			{
				throw new InvalidCastException($"INTERNAL INTEGRITY ERROR! The {nameof(Default)}.{propertyName} " +
					$"default policy setting value does not support IReadOnlyDictionary<{nameof(PlatformType)},{propType.Name}> and is expected to.");
			}
			object[] parameters = new object[] { platformId, null };
			bool found = (bool)expectedType.InvokeMember("TryGetValue", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, defaultValue, parameters);
			// A platform missing from the table throws PlatformNotSupportedException, so a new
			// PlatformType needs an entry in both tables.
			if (found)
				propInfo.SetValue(this, parameters[1]);
			else
				throw new PlatformNotSupportedException($"Platform {platformId} is not supported for policy " +
					$"setting {GetType().Name}.{propertyName}.");
		}
	}
}
