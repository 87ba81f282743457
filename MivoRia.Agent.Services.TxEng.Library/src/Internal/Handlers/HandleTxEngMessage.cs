/*
 * Base class for TxEng handlers that holds the shared model and rejects a null model when
 * constructed.
 */
using System;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal abstract class HandleTxEngMessage
    {
        protected ITxEngModel Model { get; set; }

        protected HandleTxEngMessage(ITxEngModel model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }
    }
}
