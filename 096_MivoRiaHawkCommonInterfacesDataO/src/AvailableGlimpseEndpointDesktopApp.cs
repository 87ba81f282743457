/*
 * Desktop app kinds: None is 0, and the two named apps are 1 and 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseEndpointDesktopApp
    {
        None,
        MicrosoftTeams,
        Zoom,
    }
}
