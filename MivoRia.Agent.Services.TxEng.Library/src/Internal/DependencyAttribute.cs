using System;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    /// <summary>
    /// Marks a constructor parameter as a required container dependency; Autofac resolves it like any other.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    internal sealed class DependencyAttribute : Attribute
    {
    }
}
