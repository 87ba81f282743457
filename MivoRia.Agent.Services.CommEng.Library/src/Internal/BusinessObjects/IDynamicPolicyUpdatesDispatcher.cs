namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Interface for the Dynamic Policy Updates Dispatcher.
    /// </summary>
    internal interface IDynamicPolicyUpdatesDispatcher
    {
        /// <summary>
        /// Initiates the dispatcher
        /// </summary>
        void Start();
    }
}
