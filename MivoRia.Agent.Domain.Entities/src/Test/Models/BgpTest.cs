using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// BGP test with no settings beyond those of BaseTest.
    /// </summary>
    internal class BgpTest : BaseTest, IBgpTest, IBgpTestMutable
    {
    }
}
