using System;

namespace MivoRia.Common.Server
{
    /// <summary>
    /// What a class marked for the obfuscator keeps under its original names.
    /// </summary>
    public enum ProguardGuardValue
    {
        RetainClassesMembers
    }

    /// <summary>
    /// Marks a class whose names must survive obfuscation (for example because it is read by
    /// reflection). It carries no behaviour at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ProguardAttribute : Attribute
    {
        public ProguardAttribute(ProguardGuardValue value)
        {
            Value = value;
        }

        public ProguardGuardValue Value { get; }
    }
}
