using System;

namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    ///     Description attribute for documenting Properties and Message Interfaces via Documentation Tools
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Interface | AttributeTargets.Property,
        Inherited = false,
        AllowMultiple = true)]
    public sealed class MessageDescriptionAttribute : Attribute
    {
        public string Documentation { get; }

        public MessageDescriptionAttribute(string documentation)
        {
            Documentation = documentation ?? string.Empty;
        }

        public override string ToString() => Documentation;
    }
}
