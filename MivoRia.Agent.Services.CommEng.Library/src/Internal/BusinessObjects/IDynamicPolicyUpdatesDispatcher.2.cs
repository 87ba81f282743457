namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Defines an object that dispatches dynamic policy updates across the Agent after the initial dynamic policy returned from the provisioning server is available.
    /// </summary>
    internal interface IDynamicPolicyUpdatesDispatcher
    {
        /// <summary>
        /// Starts the current dynamic policy update dispatcher.
        /// </summary>
        void Start();
    }
}
