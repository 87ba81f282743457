using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Filter flags of a test report query.
    /// </summary>
    [Flags]
    public enum AvailableTestReportQueryFilterFlags : int
    {
        None = 0
    }
}
