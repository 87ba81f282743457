namespace MivoRia.Common.Core.Configuration
{
    /// <summary>
    /// Length limit of free-text configuration strings that have no limit of their own (license
    /// text, MAC address, machine name), in characters.
    /// </summary>
    public static class ConfigParameterStringLimits
    {
        public const int StringSizeMax = 4000;
    }
}
