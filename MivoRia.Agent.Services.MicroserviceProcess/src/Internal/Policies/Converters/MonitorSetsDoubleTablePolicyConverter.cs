/*
 * Closes AbstractMonitorSetsTablePolicyConverter over double, adding only an empty constructor.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    internal class MonitorSetsDoubleTablePolicyConverter : AbstractMonitorSetsTablePolicyConverter<double>
    {
        public MonitorSetsDoubleTablePolicyConverter()
        {
        }
    }
}
