using System.Collections.Generic;


namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    /// <summary>
    /// Get calls on Context and ResultsData return copies, so changes must go through a factory
    /// rather than through the returned dictionaries.
    /// </summary>
    public interface ITxEnvelope
    {
        /// <summary>
        /// Context
        /// 
        /// Note that this must be a read-only property because the private read-only dictionary will be cloned
        /// and return on get any changes by the caller will not be persisted.
        /// </summary>
        IReadOnlyDictionary<string, string> Context { get; }

        /// <summary>
        /// Script
        /// </summary>
        string Script { get; }

        /// <summary>
        /// Results Data
        /// 
        /// Note that this must be a read-only property because the private collection will be cloned
        /// and return on get any changes by the caller will not be persisted.
        /// </summary>
        IReadOnlyDictionary<string, object> ResultsData { get; }
    }
}
