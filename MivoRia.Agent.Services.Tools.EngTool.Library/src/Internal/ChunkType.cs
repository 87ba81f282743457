/*
 * Kinds of command-line segment; None is the default zero value.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    enum ChunkType
    {
        None,
        EngToolOptions,
        Context,
        Command,
        CommandOptions
    };
}
