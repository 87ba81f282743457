namespace MivoRia.Common.Interfaces.Core
{
    //An object having an IsActive bool state
    public interface IIsActive
    {
        /// <summary>
        /// Read and write active state.
        /// </summary>
        bool IsActive { set; get; }
    }
}
