/*
 * Answers operating-system queries for one platform by plugging in feature objects found through
 * reflection. The platform type comes from the runtime, or from the constructor's override. It
 * must be settled before discovery, because the search filters on TypeId. Discovery scans this
 * assembly for types that implement a feature interface for IOperatingSystemInfo and carry an
 * ImplementationTarget attribute for that platform. Each match is created and stored in the
 * private field named after the attribute's target name, when such a field exists. Properties with
 * no attached feature fall back to fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.DotNet.PlatformAbstractions;

namespace MivoRia.Agent.Foundation.Platform.Internal
{
	/// <remarks>
	/// Contains all the agent SDK's utilization of global state discriminated by
	/// the 'RuntimeEnvironment.OperatingSystemPlatform' query.
	/// </remarks>
	internal sealed class CommonOperatingSystem : IOperatingSystemInfo
	{
		public PlatformType TypeId => _OsPlatformType;

		public Version VersionInfo => _versionInfo != null ? _versionInfo.Feature : UnknownOsVersion;

		public string PrimaryDriveLetter => _primaryDriveLetter != null ? _primaryDriveLetter.Feature : DefaultPrimaryDriveLetter;


		public CommonOperatingSystem(PlatformType? platformTypeOverride = null)
		{
			// This must run before discovery, because the feature query compares against TypeId; a
			// later override would leave the active platform's features attached.
			if (platformTypeOverride != null) _OsPlatformType = platformTypeOverride.Value;

			var implementationFeatures = FindImplementationFeaturesForPlatform();
			AttachImplementationFeatures(implementationFeatures);
		}

		private void AttachImplementationFeatures(IEnumerable<(Type, string)> features)
		{
			foreach (var item in features)
			{
				var targetField = FindTargetField(item);

				// Target names without a matching private field are skipped. When two features map
				// to the same field, the last one enumerated overwrites it.
				if (targetField == null) continue;

				// Activator needs a public parameterless constructor on the feature type.
				var featureClassInstance = Activator.CreateInstance(item.Item1);
				targetField.SetValue(this, featureClassInstance);
			}
		}

		private IEnumerable<(Type, string)> FindImplementationFeaturesForPlatform()
		{
			string featurePropertyTypeName = typeof(IImplementFeatureProperty<,>).Name;
			string featureMethodTypeName = typeof(IImplementFeatureMethod<,,>).Name;

			Assembly platformAssembly = GetType().GetTypeInfo().Assembly;

			// Find all 'IImplementFeatureProperty' and 'IImplementFeatureMethod' implementations that handle the 'TypeId' platform.
			var features =
				from Type type in platformAssembly.GetTypes()
				let typeInfo = type.GetTypeInfo()
				let customAttrs = typeInfo.CustomAttributes
				from Type ifaceType in typeInfo.ImplementedInterfaces
				let ifaceTypeInfo = ifaceType.GetTypeInfo()
				let ifaceTypeName = ifaceType.Name

				// Keep interfaces that have 'IOperatingSystemInfo' as their generic type parameter.
				where (ifaceTypeName == featurePropertyTypeName || ifaceTypeName == featureMethodTypeName)
				      && ifaceType.GenericTypeArguments[0] == typeof(IOperatingSystemInfo)

				from CustomAttributeData attrData in customAttrs
				let attrDataCtorArgs = attrData.ConstructorArguments
				where attrData.AttributeType == typeof(ImplementationTargetAttribute)
				      && (PlatformType) attrDataCtorArgs[0].Value == TypeId
				select (type, (string) attrDataCtorArgs[1].Value);

			return features;
        }

		private FieldInfo FindTargetField((Type, string) item)
		{
			// Lower-cases the first character and prefixes an underscore, so "VersionInfo" becomes
			// "_versionInfo".
			var fieldNameForFeature = $"_{char.ToLowerInvariant(item.Item2[0])}{item.Item2[1..]}";
			var targetField = GetType().GetField(fieldNameForFeature,
				BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
			return targetField;
		}

		private static PlatformType LookupActivePlatformType()
		{
			// Indexes by the runtime enum's integer value, so the table order must match that
			// enum's order.
			return PlatformMappingTable[(int) RuntimeEnvironment.OperatingSystemPlatform];
		}

		private static readonly PlatformType[] PlatformMappingTable =
		{
			PlatformType.Unknown,
			PlatformType.Windows,
			PlatformType.Linux,
			PlatformType.MacOsx,
			PlatformType.Unix
		};
		private static readonly PlatformType ActivePlatform = LookupActivePlatformType();

		private static Version UnknownOsVersion = new Version(0, 0, 0, 0);

		private static string DefaultPrimaryDriveLetter = "C:";

		private readonly IImplementFeatureProperty<IOperatingSystemInfo, Version> _versionInfo = null;
		private readonly IImplementFeatureProperty<IOperatingSystemInfo, string> _primaryDriveLetter = null;

		private PlatformType _OsPlatformType { get; set; } = ActivePlatform;
	}
}
