using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Dto.Internal
{
    /// <summary>
    ///     Used as a null object.  If no test exist to be filtered, this class is provided. 
    ///     This instance will return false for the <see cref="IsLegacyMonoTest(ISyntheticNodeTest)"/>.
    /// </summary>
    internal class NullLegacyMonoTestFilter : ILegacyMonoTestFilter
    {
        #region API
        #endregion API

        #region Attributes
        #endregion Attributes

        #region Constructors
        public NullLegacyMonoTestFilter()
        { }
        #endregion Constructors

        #region Properties and indexers
        #endregion Properties and indexers

        #region Event handlers
        #endregion Event handlers

        #region Methods
        /// <summary>
        /// Always false, even for a null test, so nothing is transitioned. Unlike
        /// LegacyMonoTestFilter, it never throws on null.
        /// </summary>
        public bool IsLegacyMonoTest(ISyntheticNodeTest test)
        {
            return false;
        }
        #endregion Methods
    }
}
