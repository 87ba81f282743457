/*
 * Parameter entity holding the navigation URL. It exposes that URL through both the read interface
 * and the mutable interface.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class NavigateToCommandParameters : INavigateToCommandParameters, INavigateToCommandParametersMutable
    {
        public NavigateToCommandParameters() 
        {
        }

        #region INavigateToCommandParameters

        public string Url { get; set; }

        #endregion /* INavigateToCommandParameters */

        #region INavigateToCommandParametersMutable

        /// <summary>
        /// The explicit mutable member only forwards to the public Url, so a write through either
        /// interface changes the same value.
        /// </summary>
        string INavigateToCommandParametersMutable.Url
        {
            get => Url;
            set => Url = value;
        }

        #endregion /* INavigateToCommandParametersMutable */
    }
}
