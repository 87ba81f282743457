using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Attribute used to specify <see cref="IPolicySource"/> priority. This is an exports attribute.
    /// Lower <see cref="PolicySourcePriority"/> are applied near the top of the chain while higher
    /// <see cref="PolicySourcePriority"/> are applied near the bottom of the chain. Each IPolicySource
    /// must have a unique priority. The DI Container will order the IPolicySource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PolicySourcePriorityAttribute : Attribute
    {
        public PolicySourcePriority Priority { get; }

        /// <summary>
        /// Each source must use a different value, or the chain order is undefined.
        /// </summary>
        public PolicySourcePriorityAttribute(PolicySourcePriority priority)
        {
            Priority = priority;
        }

        public override string ToString()
        {
            return $"{base.ToString()}: {Priority}";
        }
    }
}
