/*
 * Processes one request asynchronously, given a context that pairs a request adapter with a
 * response adapter.
 */
using System.Threading.Tasks;

namespace MivoRia.Common.Server.HttpCompat
{
    public interface IHttpRequestProcessor<TReq, TResp>
        where TReq: IHttpRequestAdapter
        where TResp: IHttpResponseAdapter
    {
        Task ProcessRequestAsync(HttpContext<TReq, TResp> context);
    }
}
