/*
 * An attribute that carries a documentation string and shows it after the type name when converted
 * to text.
 */
using System;

namespace MivoRia.Agent.Foundation.Policy
{
    public class PolicyDescriptionAttribute : Attribute
    {
        public string Docs { get; }

        public PolicyDescriptionAttribute(string docs)
        {
            Docs = docs;
        }

        public override string ToString()
        {
            // A null Docs is concatenated as an empty string, so the result ends with the colon
            // and space.
            return base.ToString() + ": " + Docs;
        }
    }
}
