namespace MivoRia.Hawk.Common.Interfaces.DataObjects

{
    /// <summary>
    /// Test is zero, the value an unset aggregation takes.
    /// </summary>
    public enum OverviewReportAggregation
    {
        Test = 0,
        Parent = 1,
    }
}
