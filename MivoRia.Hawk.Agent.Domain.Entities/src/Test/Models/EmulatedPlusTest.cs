/*
 * Extends EmulatedTest, and through it WebTest, with a user agent string, a user agent type and a
 * MiniHar reference. Each explicit IEmulatedPlusTestMutable member forwards to the matching public
 * property.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class EmulatedPlusTest : EmulatedTest, IEmulatedPlusTest, IEmulatedPlusTestMutable
    {

        /// <summary>
        /// size=0x4
        /// type=char[2048]
        /// offset=0x4
        /// </summary>
        #region Public Properties
        public string UserAgentString { get; set; }

        /// <summary>
        /// size=0x4
        /// type=AvailableUserAgentTypeId|int
        /// offset=0x0
        /// </summary>
        public AvailableUserAgentType UserAgentType { get; set; }

        /// <summary>
        /// The interface reference stays null until something assigns it.
        /// </summary>
        public ITestHar MiniHar { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// The length is not checked here, so a string of any length, an empty string or null is
        /// stored unchanged.
        /// </summary>
        string IEmulatedPlusTestMutable.UserAgentString
        {
            get { return UserAgentString; }
            set { UserAgentString = value; }
        }

        AvailableUserAgentType IEmulatedPlusTestMutable.UserAgentType
        {
            get { return UserAgentType; }
            set { UserAgentType = value; }
        }

        ITestHar IEmulatedPlusTestMutable.MiniHar
        {
            get { return MiniHar; }
            set { MiniHar = value; }
        }

        #endregion Explicit Interface Properties
    }
}
