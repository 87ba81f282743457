/*
 * Abstract stream wrapper that exposes the authentication and encryption flags of an
 * AuthenticatedStream. Each property casts the wrapped Stream to AuthenticatedStream and reads the
 * matching flag.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Net.Security;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    abstract class FxAuthenticatedStreamWrapper : FxStreamWrapper, IAuthenticatedStream
    {
        #region Private Properties
        /// <summary>
        /// This is a direct cast, so reading any flag throws if the wrapped stream is not an
        /// AuthenticatedStream.
        /// </summary>
        private AuthenticatedStream AuthStream => (AuthenticatedStream)Stream;
        #endregion

        #region Public Properties
        public bool IsAuthenticated => AuthStream.IsAuthenticated;
        public bool IsEncrypted => AuthStream.IsEncrypted;
        public bool IsMutuallyAuthenticated => AuthStream.IsMutuallyAuthenticated;
        public bool IsServer => AuthStream.IsServer;
        public bool IsSigned => AuthStream.IsSigned;
        public bool LeaveInnerStreamOpen => AuthStream.LeaveInnerStreamOpen;
        #endregion

        #region Constructors
        protected FxAuthenticatedStreamWrapper() : base()
        {
        }
        protected FxAuthenticatedStreamWrapper(AuthenticatedStream stream) : base (stream)
        {
        }
        #endregion
    }
}
