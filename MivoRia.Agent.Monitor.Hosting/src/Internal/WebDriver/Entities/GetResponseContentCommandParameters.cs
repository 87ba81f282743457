/*
 * Plain settable parameter entity for a response-content request, with one public property for
 * each member of IGetResponseContentCommandParameters.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class GetResponseContentCommandParameters : IGetResponseContentCommandParameters
    {
        public GetResponseContentCommandParameters()
        {
        }

        #region IGetResponseContentCommandParameters
        
        public bool IsChildRequest { get; set; }
        public bool IsReverse { get; set; }
        /// <summary>
        /// Both indexes are nullable, so an index the JSON leaves out stays null instead of
        /// becoming 0.
        /// </summary>
        public int? EndIndex { get; set; }
        public int? StartIndex { get; set; }
        public string Pattern { get; set; }
        public string SourceType { get; set; }
        public string Encoding { get; set; }
        
        #endregion /* IGetResponseContentCommandParameters */
    }
}
