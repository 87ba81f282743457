/*
 * Attribute holding a documentation string, exposed as Docs and appended after the attribute's
 * type name by ToString.
 */
using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    public class PolicyDescriptionAttribute : Attribute
    {
        public string Docs { get; }

        public PolicyDescriptionAttribute(string docs)
        {
            this.Docs = docs;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + this.Docs;
        }
    }
}
