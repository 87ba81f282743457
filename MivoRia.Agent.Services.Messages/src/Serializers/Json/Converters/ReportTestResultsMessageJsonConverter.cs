/*
 * Deserializes IReportTestResultsMessage values into factory-created instances, after construction
 * has verified that ReportTestResultsMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class ReportTestResultsMessageJsonConverter : MessageEntityJsonConverter<IReportTestResultsMessage, ReportTestResultsMessage>
    {
        public ReportTestResultsMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
