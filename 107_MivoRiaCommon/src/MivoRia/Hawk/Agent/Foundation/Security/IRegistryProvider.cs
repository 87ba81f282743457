namespace MivoRia.Hawk.Agent.Foundation.Security
{
    /// <summary>
    /// Registry Provider
    /// </summary>
    public interface IRegistryProvider
    {
        /// <summary>
        /// SetValue
        /// </summary>
        void SetValue(string defaultRegistryStoreKeyValueName, byte[] keyData);

        /// <summary>
        /// GetValueSafe
        /// </summary>
        object GetValueSafe(string defaultRegistryStoreDataValueName);
    }
}
