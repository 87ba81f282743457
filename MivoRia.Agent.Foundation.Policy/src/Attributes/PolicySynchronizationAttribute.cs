using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// The desired policy synchronization mode for a given IPolicyDictionary.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class PolicySynchronizationAttribute : Attribute
    {
        public PolicySynchronizationMode PolicySynchronizationMode { get; set; }

        /// <summary>
        /// Off, the zero value, means not initialized.
        /// </summary>
        public PolicySynchronizationAttribute(PolicySynchronizationMode policySynchronizationMode)
        {
            this.PolicySynchronizationMode = policySynchronizationMode;
        }
    }
}
