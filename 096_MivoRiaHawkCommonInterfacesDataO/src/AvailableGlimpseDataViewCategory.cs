/*
 * Data view categories numbered one to six; zero matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseDataViewCategory
    {
        Content = 1,
        Network = 2,
        Client = 3,
        Tracepoint = 4,
        Histogram = 5,
        Engagement = 6
    }
}
