namespace MivoRia.Hawk.Agent.Foundation.Security
{
    /// <summary>
    /// Registry Provider
    /// </summary>
    public interface IRegistryProvider
    {
        /// <summary>
        /// SetValue under the given registry sub-key
        /// </summary>
        void SetValue(string subKey, string defaultRegistryStoreKeyValueName, byte[] keyData);

        /// <summary>
        /// GetValueSafe under the given registry sub-key
        /// </summary>
        object GetValueSafe(string subKey, string defaultRegistryStoreDataValueName);
    }
}
