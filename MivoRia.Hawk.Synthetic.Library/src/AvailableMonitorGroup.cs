namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Monitor group numbers (SyntheticNodeTest.GroupNumber, at most
    /// ScheduleServerUtility.MaxMonitorGroupNumber) that the node treats specially: tests of the
    /// older plural mobile-apps group run in the pool of the mobile-app group.
    /// </summary>
    public enum AvailableMonitorGroup : byte
    {
        MobileApp = 9,
        MobileApps = 10,
    }
}
