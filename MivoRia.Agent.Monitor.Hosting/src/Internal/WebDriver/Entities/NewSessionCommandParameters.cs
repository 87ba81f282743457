/*
 * Parameter entity holding the desired capabilities for a new session. It exposes them through
 * both a read interface and a mutable interface, which share one backing property.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class NewSessionCommandParameters : INewSessionCommandParameters, INewSessionCommandParametersMutable
    {
        public NewSessionCommandParameters() 
        {
        }

        #region INewSessionCommandParameters

        public IWebDriverCapabilities DesiredCapabilities { get; set; }

        #endregion /* INewSessionCommandParameters */

        #region INewSessionCommandParametersMutable

        /// <summary>
        /// Forwards to the public DesiredCapabilities, so setting the value through the mutable
        /// interface is seen by readers of the read interface.
        /// </summary>
        IWebDriverCapabilities INewSessionCommandParametersMutable.DesiredCapabilities
        {
            get => DesiredCapabilities;
            set => DesiredCapabilities = value;
        }


        #endregion /* INewSessionCommandParametersMutable */
    }
}
