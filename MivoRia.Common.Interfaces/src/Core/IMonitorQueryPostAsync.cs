using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Asynchronous POST handler that reads the raw request body.
    /// </summary>
    public interface IMonitorQueryPostAsync
    {
        /// <summary>
        /// Support the POST macro in AlertBlazer
        /// </summary>
        /// <param name="parameters">Query string parameters</param>
        /// <param name="bodyStream">Http Request Body</param>
        /// <param name="responseContext">Http Response Context</param>
        /// <returns>should return null but can return error strings through Task<Stream></returns>
        Task<Stream> PostMonitorQueryAsync(IDictionary<string, string> parameters, Stream bodyStream, IMonitorQueryResponseContext responseContext);
    }
}
