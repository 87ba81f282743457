/*
 * Declares no members of its own; whatever it holds comes from BaseTest.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class PortTest : BaseTest, IPortTest, IPortTestMutable
    {
    }
}
