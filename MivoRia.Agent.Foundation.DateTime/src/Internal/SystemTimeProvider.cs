/*
 * Answers UtcNow by reading the system clock afresh on each access.
 */
using MivoRia.Agent.Foundation.DateTime.Interfaces;
using System;

namespace MivoRia.Agent.Foundation.DateTime.Internal
{
    internal class SystemTimeProvider : ITimeProvider
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
