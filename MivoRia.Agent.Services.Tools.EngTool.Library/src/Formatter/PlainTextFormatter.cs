/*
 * Base for plain-text formatters: it keeps the writer given at construction, and subclasses send
 * output through WriteLine, which forwards each line unchanged.
 */
using Writer = MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public abstract class PlainTextFormatter
    {
        protected Writer.IWriter Writer { get; }

        protected PlainTextFormatter(Writer.IWriter writer)
        {
            Writer = writer;
        }

        protected void WriteLine(string s)
        {
            Writer.WriteLine(s);
        }
    }
}
