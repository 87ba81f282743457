using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Synthetic node configuration application type versions data entities.
    /// </summary>
    internal class SyntheticNodeConfigurationApplicationTypeVersionsDataValidator : IValidator<ISyntheticNodeConfigurationApplicationTypeVersionsData>
    {
        #region - Public Methods -


        /// <summary>
        /// This has no rules. Any value passes, including one stored as a dictionary value.
        /// </summary>
        public void Validate(ISyntheticNodeConfigurationApplicationTypeVersionsData value)
        {
        }


        #endregion
    }

}
