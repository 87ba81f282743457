/*
 * Immutable type, name and description of one message property; ToString renders an indented block
 * of three lines, with the name at two spaces and the type and description lines at four.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public class MessagePropertyData
    {
        public string Type { get; }
        public string Name { get; }
        public string Description { get; }

        public MessagePropertyData(string type, string name, string description)
        {
            Type = type;
            Name = name;
            Description = description;
        }

        public override string ToString()
        {
            return $"  {Name}\n    Type: {Type}\n    Description: {Description}";
        }

        public delegate MessageData Factory(string type, string name, string description);
    }
}
