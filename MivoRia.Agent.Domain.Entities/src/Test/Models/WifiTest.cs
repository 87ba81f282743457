/*
 * Adds no members; every value comes from BaseTest.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	internal class WifiTest : BaseTest, IWifiTest, IWifiTestMutable { }
}
