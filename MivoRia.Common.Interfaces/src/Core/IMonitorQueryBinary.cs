/*
 * Extends IMonitorQuery with a byte-array result built from the same parameters and context.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorQueryBinary : IMonitorQuery
    {
        byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext);
    }
}
