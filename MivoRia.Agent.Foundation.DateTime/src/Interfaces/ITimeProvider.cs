/*
 * Supplies the current time as a UTC DateTimeOffset through one property.
 */
using System;

namespace MivoRia.Agent.Foundation.DateTime.Interfaces
{
    public interface ITimeProvider
    {
        DateTimeOffset UtcNow { get; }
    }
}
