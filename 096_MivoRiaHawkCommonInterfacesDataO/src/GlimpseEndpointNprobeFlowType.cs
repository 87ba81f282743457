/*
 * Lists endpoint flow media kinds; Unknown at zero is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum GlimpseEndpointNprobeFlowType
    {
        Unknown = 0,
        Video = 1,
        Audio = 2,
        ScreenShare = 3,
        Control = 4,     
    }
}
