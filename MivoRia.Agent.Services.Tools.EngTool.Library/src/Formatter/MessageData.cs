/*
 * Immutable pair of a name and a description; ToString joins them with " - ", and the nested
 * Factory delegate builds an instance from the two strings.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public class MessageData
    {
        public string Name { get; }
        public string Description { get; }

        public MessageData(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public override string ToString()
        {
            return Name + " - " + Description;
        }

        public delegate MessageData Factory(string name, string description);
    }
}
