/*
 * Image kinds. None is 0, and Unknown comes last at 5.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum PageSpeedImageType
    {
        None = 0,
        Jpeg = 1,
        Png = 2,
        Gif = 3,
        Svg = 4,
        Unknown = 5
    }
}
