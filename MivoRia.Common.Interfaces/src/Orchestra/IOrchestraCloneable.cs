namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The OrchestraCloneable interface.
    /// </summary>
    public interface IOrchestraCloneable
    {
        /// <summary>
        /// The clone efficient.
        /// </summary>
        /// <returns>
        /// Clone of the object.
        /// </returns>
        IOrchestraReportData CloneEfficient(string reportSetName);
    }
}
