namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// None is 0 and is the default. Custom and Template take 1 and 2 by position.
    /// </summary>
    public enum AvailableAlertInstructionType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Custom Text Input
        /// </summary>
        Custom,

        /// <summary>
        /// Custom Text Template
        /// </summary>
        Template
    }
}
