namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The types of the Events when a PushApi will be sent.
    /// </summary>
    public enum AvailableApiPushTemplateType
    {
        /// <summary>
        /// There is no zero member, so a default-initialized value matches no named event.
        /// </summary>
        Alert = 1,

        SyntheticNode = 2,

        CustomReports = 3
    }
}
