/*
 * Adds no members; any state or behaviour comes from BaseTest.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class NtpTest : BaseTest, INtpTest, INtpTestMutable
    {
    }
}
