/*
 * Generic contract exposing one read-only Value of type T.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IBaseId<T>
    {
        T Value { get; }
    }
}
