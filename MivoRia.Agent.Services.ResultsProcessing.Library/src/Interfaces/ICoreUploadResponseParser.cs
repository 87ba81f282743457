/*
 * Declares a parser that turns a content-available response into an upload outcome, returning
 * explanatory text through an out parameter.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface ICoreUploadResponseParser
{
    CoreUploadResult Parse(
        IContentAvailableMessage response,
        out string details);
}
