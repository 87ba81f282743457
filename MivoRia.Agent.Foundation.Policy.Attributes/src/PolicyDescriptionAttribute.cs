/*
 * An attribute that stores a documentation string given at construction and shows it after its
 * type name when printed.
 */
using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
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
            // A null Docs concatenates as empty, so the text ends with the colon and space.
            return base.ToString() + ": " + Docs;
        }
    }
}
