/*
 * Parameter entity for the extended navigate command. It adds headers, a child flag, an HTTP
 * method and body data to the inherited Url, and ExtendedNavigateToCommand.Initialize reads all of
 * them.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class ExtendedNavigateToCommandParameters : NavigateToCommandParameters, IExtendedNavigateToCommandParameters
    {
        public ExtendedNavigateToCommandParameters() 
        {
        }

        #region IExtendedNavigateToCommandParameters

        /// <summary>
        /// Stays null when the JSON has no headers; Execute checks for that before calling
        /// SetHeaders.
        /// </summary>
        public IReadOnlyList<IHeaderInfo> Headers { get; set; }
        
        public bool IsChild { get; set; }

        public string Method { get; set; }

        public string SendData { get; set; }
        
        #endregion /* IExtendedNavigateToCommandParameters */
    }
}
