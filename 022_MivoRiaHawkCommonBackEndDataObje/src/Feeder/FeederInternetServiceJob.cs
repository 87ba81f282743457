using MivoRia.Common.Server.Feeder;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederInternetServiceJob : DictionaryDeltaFullFeederJob<short, FeederInternetService>
    {
        protected FeederInternetServiceJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, "x") { }
    }
}
