/*
 * Marks a policy source class with a platform it covers; AllowMultiple lets one class list several
 * platforms, and Inherited = false keeps derived classes from picking up these marks.
 */
using System;

using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Attribute used to specify <see cref="IPolicySource"/> platform coverage
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class PolicySourcePlatformAttribute : Attribute
    {
        public PlatformType Platform { get; }

        public PolicySourcePlatformAttribute(PlatformType platform)
        {
            this.Platform = platform;
        }

        public override string ToString()
        {
            return $"{base.ToString()}: {this.Platform}";
        }
    }
}
