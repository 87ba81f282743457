/*
 * Asks for a transaction script to run and throws ArgumentNullException for a null envelope. The
 * first constructor makes the directory's TxEng address both type owner and destination; the
 * second uses the given destination for both roles.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng;

internal class TxiExecuteTxScriptMessage: Message, ITxiExecuteTxScriptMessage
{
    public ITxEnvelope TxEnvelope { get; set; } = null!;

    public TxiExecuteTxScriptMessage() { }

    public TxiExecuteTxScriptMessage(IMicroserviceDirectory microserviceDirectory, ITxEnvelope txEnvelope) : base(typeof(TxiExecuteTxScriptMessage), microserviceDirectory.TxEng) => TxEnvelope = txEnvelope ?? throw new ArgumentNullException(nameof(txEnvelope));

    public TxiExecuteTxScriptMessage(IMicroserviceDirectory microserviceDirectory, ITxEnvelope txEnvelope, MicroserviceAddress destination) : base(typeof(TxiExecuteTxScriptMessage), destination) => TxEnvelope = txEnvelope ?? throw new ArgumentNullException(nameof(txEnvelope));
}
