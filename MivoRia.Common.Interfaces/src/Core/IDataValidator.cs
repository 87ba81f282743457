namespace MivoRia.Common.Interfaces.Core
{
    public interface IDataValidator
    {
        /// <summary>
        /// Validates data
        /// </summary>
        /// <returns>True for good, false otherwise</returns>
        bool IsDataValid();
    }
}
