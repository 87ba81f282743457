/*
 * Five fixed microservice addresses exposed as properties; the serializer decorator reads every
 * public property by reflection to build its set of known destinations.
 */
namespace MivoRia.Agent.Services.Messages
{
    class MicroserviceDirectory : IMicroserviceDirectory
    {
        public MicroserviceAddress CommEng { get; } = new MicroserviceAddress("CommEng");
        public MicroserviceAddress DataEng { get; } = new MicroserviceAddress("DataEng");
        public MicroserviceAddress LogEng { get; } = new MicroserviceAddress("LogEng");
        public MicroserviceAddress TestEng { get; } = new MicroserviceAddress("TestEng");
        public MicroserviceAddress TxEng { get; } = new MicroserviceAddress("TxEng");
    }
}
