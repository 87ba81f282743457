/*
 * Output sink: Write emits an object, and WriteLine emits it followed by a line end.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Writer
{
    public interface IWriter
    {
        void Write(object obj);
        void WriteLine(object obj);
    }
}
