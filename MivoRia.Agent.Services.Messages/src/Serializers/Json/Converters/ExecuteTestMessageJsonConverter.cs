/*
 * Supplies the JSON converter for IExecuteTestMessage, paired with its ExecuteTestMessage model;
 * the generic base does the work and receives the injected object factory.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Models.TestEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class ExecuteTestMessageJsonConverter : MessageEntityJsonConverter<IExecuteTestMessage, ExecuteTestMessage>
    {
        #region Public Constructor(s)

        public ExecuteTestMessageJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
