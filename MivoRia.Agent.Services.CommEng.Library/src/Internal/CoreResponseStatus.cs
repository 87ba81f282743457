/*
 * The two status levels a core response can carry: normal or warning.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal enum CoreResponseStatus
{
    Normal = 0,
    Warning = 1
}
