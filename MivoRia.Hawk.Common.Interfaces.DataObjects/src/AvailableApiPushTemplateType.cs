namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Describes the template type to be used in the relevant context.
    /// </summary>
    public enum AvailableApiPushTemplateType : int
    {
        /// <summary>
        /// The template is an alert template.
        /// </summary>
        Alert = 1,

        /// <summary>
        /// The template is a synthetic node template.
        /// </summary>
        SyntheticNode = 2,

        /// <summary>
        /// The template is a custom report template.
        /// </summary>
        CustomReports = 3,

        /// <summary>
        /// The template is a RUM template.
        /// </summary>
        RUM = 4,
        // members the BackEndDataObjects code (022/084) uses
        Data = 5,
        Generic = 6,
        MicrosoftTeams = 7
    }
}
