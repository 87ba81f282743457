/*
 * Carries a raw byte payload on top of BaseTest.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class LegacyMonoTest : BaseTest, ILegacyMonoTest, ILegacyMonoTestMutable
    {
        /// <summary>
        /// The array is stored and returned by reference, so callers can change its bytes in place.
        /// </summary>
        public byte[] Payload { get; set; }

        #region Implementation of ILegacyMonoTestMutable

        byte[] ILegacyMonoTestMutable.Payload
        {
            get => Payload;
            set => Payload = value;
        }
        #endregion
    }
}
