/*
 * Builds an ITxEnvelope from context values and the script to run.
 */
using System.Collections.Generic;


namespace MivoRia.Agent.Services.Messages.Interfaces.TxEng
{
    public interface ITxEnvelopeFactory
    {
        ITxEnvelope Create(IReadOnlyDictionary<string, string> contextData, string script);
    }
}
