/*
 * Base for CommEng message handlers, holding the model they forward message contents to; a null
 * model is rejected at construction.
 */
using System;

using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    internal abstract class HandleCommEngMessage
    {
        protected ICommEngModel Model { get; set; }

        protected HandleCommEngMessage(ICommEngModel model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }
    }
}
