/*
 * Holds a transaction script with its context and any results data. Both constructors leave
 * ResultsData null.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxEnvelope : ITxEnvelope
{
    public IReadOnlyDictionary<string, string>? Context { get; set; }
    public string? Script { get; set; } = null!;
    public IReadOnlyDictionary<string, object>? ResultsData { get; set; }

    public TxEnvelope() { }

    public TxEnvelope(IReadOnlyDictionary<string, string> context, string script)
    {
        Context = context;
        Script = script;
    }
}
