/*
 * Lists waterfall request kinds numbered from one, so zero matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   public enum AvailableWaterfallDataRequestType
    {
        XMLHttpRequest = 1,
        SVG = 2,
        Image = 3,
        Script = 4,
    }
}
