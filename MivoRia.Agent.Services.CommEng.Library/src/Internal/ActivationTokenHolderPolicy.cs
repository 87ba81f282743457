/*
 * Holds the names used to find an activation token: the HTTP header key, plus the registry value
 * names for the token's data, its key and a machine id, and the registry paths to read them from.
 * Each property starts from a constant in the nested Default class. The constructor only passes
 * its two policy sources on to the base Policy.
 */
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Policies;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal class ActivationTokenHolderPolicy : Policy, IActivationTokenHolderPolicy2
{
    //  Methods:
    #region Constructors/Destructors
    public ActivationTokenHolderPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
    {
    }
    #endregion Constructors/Destructors

    #region Private Classes
    /// <summary>
    /// These are the starting values for the public properties below. The registry paths here are
    /// full paths that begin with the hive name, not subkeys relative to a hive.
    /// </summary>
    private static class Default
    {
        public const string HttpHeaderKeyName = "CPT";
        public const string RegistryDataValueName = "Data";
        public const string RegistryKeyValueName = "Key";
        public const string RegistrySubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\meldaLor\Security\MostRecentSchedulerToken";
        public const string MachineIdRegistrySubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\meldaLor\Hawk\SyntheticNode\Service";
        public const string MachineIdRegistryValueName = @"MachineId";
    }
    #endregion

    //  Properties:
    #region Public Properties

    public string HttpHeaderKeyName { get; private set; } = Default.HttpHeaderKeyName;
    public string RegistryDataValueName { get; private set; } = Default.RegistryDataValueName;
    public string RegistryKeyValueName { get; private set; } = Default.RegistryKeyValueName;
    /// <summary>
    /// Both the Data and Key value names are read under this one path.
    /// </summary>
    public string RegistrySubKey { get; private set; } = Default.RegistrySubKey;
    public string MachineIdRegistrySubKey { get; private set; } = Default.MachineIdRegistrySubKey;
    public string MachineIdRegistryValueName { get; private set; } = Default.MachineIdRegistryValueName;
    #endregion Public Properties

}
