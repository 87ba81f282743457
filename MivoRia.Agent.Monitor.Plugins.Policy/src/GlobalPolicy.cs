namespace MivoRia.Agent.Monitor.Plugins.Policy;

using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

/// <summary>
/// Defines a base class for TM plugins whose configuration policy includes a section for configurable settings that
/// apply to all SCRIPT tests. This object is <em>not</em> thread safe and is meant to be scoped to the lifetime of a
/// single test execution only.
/// </summary>
public class GlobalPolicy
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GlobalPolicy"/> class.
    /// </summary>
    /// <param name="monitorPolicy">The underlying test monitor policy object.</param>
    /// <exception cref="ArgumentNullException"><paramref name="monitorPolicy"/> is <see langword="null"/>.</exception>
    public GlobalPolicy(ITestMonitorPolicy monitorPolicy)
    {
        this.TestMonitorPolicy = monitorPolicy ?? throw new ArgumentNullException(nameof(monitorPolicy));
    }

    /// <summary>
    /// Gets the test monitor policy object that has been verified to have the global policy section.
    /// </summary>
    /// <value>
    /// The underlying test monitor policy object.
    /// </value>
    protected ITestMonitorPolicy TestMonitorPolicy { get; }

    /// <summary>
    /// Tries to the get the value of a global policy setting.
    /// </summary>
    /// <typeparam name="T">The .NET type to interpret the underlying setting value as.</typeparam>
    /// <param name="settingName">Name of the setting to look up.</param>
    /// <param name="policyValue">The destination for the policy setting value.</param>
    /// <returns>
    /// <see langword="true"/> if the setting was read from the global policy section and interpreted as the given type <typeparamref name="T"/>;
    /// <see langword="false"/> if the setting was not found in the global policy section, in which case the value in
    /// <paramref name="policyValue"/> will be set to the default value for <typeparamref name="T"/> by this method.
    /// </returns>
    protected bool TryGetGlobalPolicyValue<T>(string settingName, out T policyValue)
    {
        // The out value must be assigned before any return, so the default is set first and only
        // overwritten on a successful conversion.
        policyValue = default(T)!;

        var settingValueString = this.TestMonitorPolicy[settingName];

        var foundSetting = false;

        // A missing setting returns false with the default already assigned; an empty string still
        // counts as present and is handed to the converter.
        if (settingValueString != null)
        {
            try
            {
                // ConvertFromInvariantString parses with the invariant culture, so numbers and
                // dates in the policy read the same whatever the host's regional settings are. A
                // null result from the converter passes through the cast as the default for
                // reference and nullable types.
                policyValue = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(settingValueString)!;
                foundSetting = true;
            }
            catch (Exception e)
            {
                // Any converter failure, whether a malformed string or a type with no string
                // converter, surfaces as InvalidDataException with the original exception kept as
                // the inner exception.
                throw new InvalidDataException
                (
                    $"CONFIGURATION ERROR! The configuration setting {TestMonitorPolicyName.Value}_{settingName} value format is incorrect (\"{settingValueString}\"). " +
                    $"Verify the input data format is correct for the given configuration setting.{Environment.NewLine}{Environment.NewLine}" +
                    $"DETAILS: Supplied configuration setting value is not convertible to type {typeof(T)}. " +
                    "Either the supplied input string is not in the correct format for the destination type or the destination type does not " +
                    "support conversion from a string. The latter case may indicate a programming error exists in the code.",
                    e
                );
            }
        }
        return foundSetting;
    }

    /// <summary>
    /// Lazily computed name of the test monitor policy, taken from the plugin assembly's file name.
    /// </summary>
    private static readonly Lazy<string> TestMonitorPolicyName = new Lazy<string>
    (
        () => Path.GetFileNameWithoutExtension
        (
            Path.GetFileNameWithoutExtension
            (
                Assembly.GetExecutingAssembly().Location
            )
        )
    );
}
