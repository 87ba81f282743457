/*
 * Closes AbstractMonitorSetsTablePolicyConverter over int, adding only an empty constructor.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    internal class MonitorSetsIntTablePolicyConverter : AbstractMonitorSetsTablePolicyConverter<int>
    {
        public MonitorSetsIntTablePolicyConverter()
        {
        }
    }
}
