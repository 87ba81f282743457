/*
 * Two core response states, normal and warning, with the default values 0 and 1.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal enum CoreResponseStatus
{
    Normal,
    Warning
}
