/*
 * Registers a GET "error" route that only calls ErrorSimulator.ThrowError; if that throws, Nancy's
 * 500 handling, such as SimpleInternalErrorHandler, builds the response.
 */
using Nancy;
using MivoRia.Hawk.Agent.Service.Api.Models;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class ErrorNancyModule : BaseNancyModule
    {

        public ErrorNancyModule(ILoggerWrapper loggerWrapper) : base(null, null, loggerWrapper)
        {
            Get("error", _ => {
                ErrorSimulator.ThrowError();
                return null;
            });
        }
    }
}
