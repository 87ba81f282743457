using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;
using System;
using System.Collections.Generic;
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.State
{
    /// <summary>
    /// Represents a <see cref="IRepositoryCriteria{TExpression}"/>-compliant implementation for use against an instance of
    /// the <see cref="JsonFileMicroserviceStateRepository"/> class (which internally is based on the
    /// JsonFlatFileDataStore technology.).
    /// </summary>
    /// <remarks>
    /// This class implements <see cref="IRepositoryCriteria{TExpression}"/> and requires its usage semantics.  However,
    /// there is no current need to seal this class as it has no derived classes.  Therefore this is simply implementing
    /// a required interface, and can be unsealed if a need arises to extend this class in the future.
    /// </remarks>
    internal class JsonFileMicroserviceStateRepositoryCriteria : IRepositoryCriteria<string>
    {
        /// <summary>
        /// Initializes an instance of the <see cref="JsonFileMicroserviceStateRepositoryCriteria"/> class.
        /// </summary>
        /// <param name="key">The key value against which to establish criteria.</param>
        /// <exception cref="ArgumentNullException">if <paramref name="key"/> was <see langword="null" />, unexpectedly.</exception>
        /// <exception cref="ArgumentOutOfRangeException">if <paramref name="key"/> was set to empty string or an all-whitespace string.</exception>
        public JsonFileMicroserviceStateRepositoryCriteria(string key)
        {
            // Null and blank keys throw different exception types.
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentOutOfRangeException(nameof(key), "string is empty or all whitespace");
            // The key is stored untrimmed, so " a" and "a" are distinct keys.
            Expression = key;
        }   // end constructor ()

        #region IRepositoryCriteria<string> Context
        /// <inheritdoc/>
        public IReadOnlyDictionary<object, object> Context {
            // Always null, so callers must not assume a context dictionary exists.
            get => null;
        }   // end property Context
        #endregion

        #region IRepositoryCriteria<string> Implementation
        /// <inheritdoc/>
        public string Expression { get; }
        #endregion
    }   // end class JsonFileMicroserviceStateRepositoryCriteria
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.State
