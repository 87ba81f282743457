/*
 * Class-only attribute that holds a command's description text; ToString puts the attribute's type
 * name and a colon before that text.
 */
using System;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandDescriptionAttribute : Attribute
    {
        public string Docs { get; }

        public CommandDescriptionAttribute(string docs)
        {
            this.Docs = docs;
        }

        public override string ToString()
        {
            return $"{base.ToString()}: {Docs}";
        }
    }
}
