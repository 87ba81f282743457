/*
 * Settable name/value pair of strings, deserialized through SetOptionCommandParameterConverter.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class SetOptionCommandParameters : ISetOptionCommandParameters
    {
        public SetOptionCommandParameters() 
        {
        }

        #region ISetOptionCommandParameters

        /// <summary>
        /// Both properties are plain strings with no validation here.
        /// </summary>
        public string Name { get; set;}

        public string Value { get; set;}

        #endregion /* ISetOptionCommandParameters */
    }
}
