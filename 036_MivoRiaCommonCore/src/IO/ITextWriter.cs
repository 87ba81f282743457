/*
 * Declares Write, which takes a TextFile as its target.
 */
namespace MivoRia.Common.Core.IO
{
    public interface ITextWriter
    {
        void Write(TextFile writer);
    }
}
