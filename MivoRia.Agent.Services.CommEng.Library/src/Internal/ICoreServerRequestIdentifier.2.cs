/*
 * Builds a request context from the candidate endpoints, the request's unique id and the reply
 * address.
 */
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface ICoreServerRequestIdentifier
{
    CoreServerRequestContext Identify(IEnumerable<Uri> endpoints, UniqueMessageId requestId, MicroserviceAddress replyAddress);
}
