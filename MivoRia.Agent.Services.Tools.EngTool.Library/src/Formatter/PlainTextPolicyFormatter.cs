/*
 * Writes one policy as "ClassName_Name - Description" followed by a "Default:" line, in a single
 * WriteLine call.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public class PlainTextPolicyFormatter : PlainTextFormatter, IPolicyFormatter
    {
        public PlainTextPolicyFormatter(Writer.IWriter writer) 
            : base(writer)
        {
        }

        public void Format(PolicyData obj)
        {
            WriteLine($"{obj.ClassName}_{obj.Name} - {obj.Description}\nDefault: {obj.Default}");
        }
    }
}
