/*
 * Declares an exception carrying only a message, passed unchanged to the base Exception.
 */
using System;

namespace MivoRia.Common.Core.GarbageCollection
{
    public class GarbageCollectionMonitorException : Exception
    {
        public GarbageCollectionMonitorException(string message) : base(message)
        { }
    }
}
