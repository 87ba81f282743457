namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    /// <summary>
    /// Uint table. A negative value or one above uint range makes the conversion fail.
    /// </summary>
    internal class MonitorSetsUintTablePolicyConverter : AbstractMonitorSetsTablePolicyConverter<uint>
    {
        public MonitorSetsUintTablePolicyConverter()
        {
        }
    }
}
