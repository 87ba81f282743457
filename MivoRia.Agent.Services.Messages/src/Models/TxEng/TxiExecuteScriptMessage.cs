/*
 * Builds the script-execution request around a base message, made from its own type and a target
 * address. The constructors differ only in where that address comes from.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Messages.Models.TxEng
{
    class TxiExecuteScriptMessage : Message, ITxiExecuteScriptMessage
    {
        #region Constructors

        /// <summary>
        /// Leaves TxEnvelope null until it is assigned through the public setter.
        /// </summary>
        public TxiExecuteScriptMessage() { }

        /// <summary>
        /// Targets the directory's TxEng entry. The base constructor runs before the envelope
        /// check, so a null directory fails first.
        /// </summary>
        public TxiExecuteScriptMessage(IMicroserviceDirectory microserviceDirectory, ITxEnvelope txEnvelope) :
            base(typeof(TxiExecuteScriptMessage), microserviceDirectory.TxEng)
        {
            if (txEnvelope == null)
                throw new ArgumentNullException(nameof(txEnvelope));
            this.TxEnvelope = txEnvelope;
        }

        public TxiExecuteScriptMessage(IMicroserviceDirectory microserviceDirectory, ITxEnvelope txEnvelope, MicroserviceAddress destination) :
            base(typeof(TxiExecuteScriptMessage), destination)
        {
            if (txEnvelope == null)
                throw new ArgumentNullException(nameof(txEnvelope));
            this.TxEnvelope = txEnvelope;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Publicly settable, unlike the interface, so the parameterless constructor can be
        /// completed after creation.
        /// </summary>
        public ITxEnvelope TxEnvelope { get; set; }

        #endregion
    }
}
