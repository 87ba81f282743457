/*
 * Settable entity describing one header to apply: its name, value, category and optional child
 * pattern. ExtendedNavigateToCommand.SetHeaders reads these.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class HeaderInfo : IHeaderInfo
    {
        public HeaderInfo() 
        {
        }

        #region IHeaderInfo

        public HeaderCategory Category { get; set; }

        public string ChildRegex { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
        
        #endregion /* IHeaderInfo */
    }
}
