using System;
using System.Collections.Concurrent;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    // message mapper provides a way to cut the bond between request and response.
    // for example we can have a single runner task running that will receive response messages
    // and forward/handle them properly (based on their sender ID) to the correct instance.
    internal abstract class HandleInterpreterResponseMessage : IHandleInterpreterResponseMessage
    {
        public bool RegisterInstance(UniqueMessageId initialMessageId, ITxTestContext testContext)
        {
            if (initialMessageId == UniqueMessageId.Invalid)
                throw new ArgumentException($"Invalid {nameof(UniqueMessageId)} specified: {initialMessageId}");

            if (testContext == null)
                throw new ArgumentNullException(nameof(testContext));

            // TryAdd returns false instead of throwing when the ID is already registered, so the
            // context registered first for an ID stays in place.
            return _MessageMapper.TryAdd(initialMessageId, testContext);
        }

        public bool UnregisterInstance(UniqueMessageId initialMessageId)
        {
            ITxTestContext instance = null;
            // Returns false if the ID was never registered or is already removed. The removed
            // context is only dropped from the map and is not disposed here.
            return _MessageMapper.TryRemove(initialMessageId, out instance);
        }

        /// <summary>
        /// Concurrent so that register, unregister and lookup can run on different threads without
        /// extra locking.
        /// </summary>
        protected ConcurrentDictionary<UniqueMessageId, ITxTestContext> _MessageMapper 
            = new ConcurrentDictionary<UniqueMessageId, ITxTestContext>();
    }
}
