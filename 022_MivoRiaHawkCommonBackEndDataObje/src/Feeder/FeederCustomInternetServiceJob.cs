using MivoRia.Common.Server.Feeder;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederCustomInternetServiceJob : DictionaryDeltaFullFeederJob<int, FeederCustomInternetService>
    {
        protected FeederCustomInternetServiceJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, "x") { }
    }
}
