namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public class PolicyData
    {
        /// <summary>
        /// Delegate with the same signature as the constructor; Help receives one to create
        /// instances.
        /// </summary>
        public delegate PolicyData Factory(string className, string name, string description, object @default);

        public string ClassName { get; }
        public string Name { get; }
        public string Description { get; }
        public object Default { get; }

        public PolicyData(string className, string name, string description, object @default)
        {
            ClassName = className;
            Name = name;
            Description = description;
            Default = @default;
        }

        public override string ToString()
        {
            // Class "Send", name "Count", description "n" and default 1 give "Send_Count - n",
            // then a newline, then "Default: 1".
            return $"{ClassName}_{Name} - {Description}\nDefault: {Default}";
        }
    }
}
