using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Form posts may repeat a field, so each field maps to a list of values.
    /// </summary>
    public interface IMonitorQueryFormPost
    {
        /// <summary>
        /// Support the POST macro in AlertBlazer
        /// </summary>
        /// <param name="parameters">Query string parameters</param>
        /// <param name="formValues">Form post values</param>
        /// <param name="responseContext">Http Response Context</param>
        /// <returns>should return empty string "" but can return error strings</returns>
        string PostMonitorQueryForm(IDictionary<string, string> parameters, IDictionary<string, IList<string>> formValues, IMonitorQueryResponseContext responseContext);
    }
}
