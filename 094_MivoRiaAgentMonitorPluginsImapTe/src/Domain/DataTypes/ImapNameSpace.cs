namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
    /// <summary>
    /// The order sets the underlying values 0, 1 and 2, so reordering changes any stored or
    /// compared numbers.
    /// </summary>
    public enum ImapNameSpace
    {
        /// <summary>
        /// Personal NameSpaces
        /// </summary>
        PersonalNameSpaces,

        /// <summary>
        /// Shared NameSpaces
        /// </summary>
        SharedNameSpaces,

        /// <summary>
        /// Other NameSpaces
        /// </summary>
        OtherNameSpaces
    }
}
