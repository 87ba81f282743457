/*
 * One error as a numeric code and a message, both settable.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IErrorEntry
    {
        int code { get; set; }
        string message { get; set; }
    }
}
