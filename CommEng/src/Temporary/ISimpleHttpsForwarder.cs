/*
 * Pairs ASP.NET Core pipeline setup, which takes the application builder and hosting environment,
 * with a per-request handler that filters and forwards each HttpContext.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal interface ISimpleHttpsForwarder
    {
        void Configure ( IApplicationBuilder app, IWebHostEnvironment env );

        Task FilterAndForwardRequestsAsync ( HttpContext context );
    }
}
