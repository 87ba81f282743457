/*
 * Shared base for the test engine handlers: it stores the model they forward messages to and
 * rejects a null model when constructed.
 */
using System;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Handlers
{
    internal abstract class HandleTestEngMessage 
    {
        protected ITestEngModel Model { get; set; }

        protected HandleTestEngMessage(ITestEngModel model)
        {
            Model = model ?? throw new ArgumentNullException(paramName: nameof(model));
        }
    }
}
