namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Indicates the type of instruction (Alert custom instructions or Alert Summary Template Instructions).
    /// </summary>
    public enum AvailableAlertInstructionType
    {
        /// <summary>
        /// Unspecified
        /// </summary>
        None = 0,
        /// <summary>
        /// Basic Custom Instruction
        /// </summary>
        Custom,
        /// <summary>
        /// Template Instructions
        /// </summary>
        Template
    }
}
