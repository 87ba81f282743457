/*
 * Adds nothing to WebTest beyond declaring the IEmulatedTest and IEmulatedTestMutable interfaces.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class EmulatedTest : WebTest, IEmulatedTest, IEmulatedTestMutable
	{}
}
