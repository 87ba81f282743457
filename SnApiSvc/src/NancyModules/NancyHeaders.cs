/*
 * Adds CORS headers and a version header to a Nancy response; the version, read once in the
 * constructor from the assembly holding this class, is the same for every response.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Nancy;
using System.Reflection;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class NancyHeaders : INancyHeaders
    {

        private string _Version { get; set; }

        public NancyHeaders()
        {
            _Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void AssignHeaders(NancyContext Context)
        {
            // Nancy's header indexer gives a sequence, joined with spaces, so a missing Origin
            // gives an empty value; echoing the origin instead of "*" is needed because browsers
            // reject a wildcard origin when credentials are allowed.
            var origin = string.Join(" ", Context.Request.Headers["Origin"]);

            // Response headers form a dictionary, so Add throws if a header is already present;
            // call this once per response.
            Context.Response.Headers.Add(Constants.HeaderAccessControlAllowOrigin, origin);
            Context.Response.Headers.Add(Constants.HeaderAccessControlAllowMethods, Constants.Methods);
            Context.Response.Headers.Add(Constants.HeaderAccessControlAllowCredentials, Constants.True);
            Context.Response.Headers.Add(Constants.HeaderAccessControlAllowHeaders, Constants.Allowed);
            Context.Response.Headers.Add(Constants.HeaderHawkSyntheticNodeVersion, _Version);
        }
    }
}
