/*
 * Reuses all of PingTest's members, adds none, and only declares further interfaces.
 */
#region Usings

using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class TraceRouteTest : PingTest, ITraceRouteTest, ITraceRouteTestMutable { }
}
