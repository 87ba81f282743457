/*
 * Closes AbstractMonitorSetsTablePolicyConverter over bool, adding only an empty constructor.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    internal class MonitorSetsBoolTablePolicyConverter : AbstractMonitorSetsTablePolicyConverter<bool>
    {
        public MonitorSetsBoolTablePolicyConverter()
        {
        }
    }
}
