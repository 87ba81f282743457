namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeWebSocketTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData
    {
        public SyntheticNodeWebSocketTestResultsData() { }
    }
}
