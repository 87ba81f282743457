/*
 * Declares Read, which takes a TextFile as its source.
 */
namespace MivoRia.Common.Core.IO
{
    public interface ITextReader
    {
        void Read(TextFile reader);
    }
}
