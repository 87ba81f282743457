/*
 * Formats one PolicyData entry that describes a single policy property.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    public interface IPolicyFormatter
    {
        void Format(PolicyData obj);
    }
}
