using MivoRia.Common.Server.Feeder;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederTestJob<T> : DictionaryDeltaFullFeederJob<long, T> where T : FeederTest, new()
    {
        protected FeederTestJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, "feeder_test.dat.gz") { }
    }
}
