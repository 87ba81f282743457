namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// A thread-safe key/value policy dictionary interface. The Agent Foundation uses string keys and string values
    /// for policy. Each key uses a known prefix (for example MyAgent.), implying it's the base and the
    /// remainder of the key is the value's parameter. For example MyAgent.MyPolicy is the entirety, the base is
    /// MyAgent. and the parameter is MyPolicy. This prefix may be arbitrary, allowing for completely separate sets of
    /// configuration settings to be stored in a single policy dictionary. No setting parameter may contain a '.' in its
    /// name so that it may always be split at the first '.` in the full string, i.e. setting my.policy where the prefix is
    /// my. the setting name is policy. As a result the following is not allowed: my.policy.setting. because the setting parameter
    /// would entirely be '.' but the Policy framework would put the entire system into a faulted state resulting in runtime errors.
    /// </summary>
    public interface IPolicyDictionary2 : IPolicyDictionary
    {
        /// <summary>
        /// The <see cref="IPolicyConverterFactory"/> implementation used to source
        /// out <see cref="IPolicyConverter"/>
        /// </summary>
        IPolicyConverterFactory PolicyConverterFactory { get; }
    }
}
