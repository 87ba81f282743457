/*
 * Adds no members of its own; all values and behaviour come from BaseTest.
 */
#region Usings

using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class SslTest : BaseTest, ISslTest, ISslTestMutable { }
}
