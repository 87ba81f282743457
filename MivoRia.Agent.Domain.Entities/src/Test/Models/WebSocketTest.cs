/*
 * Adds no members; all data is inherited from WebTest.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	internal class WebSocketTest : WebTest, IWebSocketTest, IWebSocketTestMutable { }
}
