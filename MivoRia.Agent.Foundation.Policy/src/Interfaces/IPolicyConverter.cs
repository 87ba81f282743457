using System;

namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Policy converter contract.
    /// </summary>
    public interface IPolicyConverter
    {
        /// <summary>
        /// Attempts to convert the input string to an un-parameterized version of the specified type.
        /// </summary>
        /// <param name="propName">The name of the property to which the input data must be set.</param>
        /// <param name="propType">The policy's native value type.</param>
        /// <param name="value">The raw input value that must be converted to the the target type.</param>
        /// <returns>Indicates if the conversion was successful</returns>
        (bool success, object convertedValue, string reason) TryConvert(string propName, Type propType, string value);
    }
}
