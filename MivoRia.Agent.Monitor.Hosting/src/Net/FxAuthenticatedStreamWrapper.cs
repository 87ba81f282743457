/*
 * Exposes the authentication flags of a wrapped AuthenticatedStream through IAuthenticatedStream
 * on top of the FxStreamWrapper stream wrapper. Each property casts the base Stream and reads the
 * matching flag from it.
 */
using System.Net.Security;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    internal abstract class FxAuthenticatedStreamWrapper : FxStreamWrapper, IAuthenticatedStream
    {
        /// <summary>
        /// Cast on every access. It holds when the base Stream is the AuthenticatedStream given to
        /// the protected constructor.
        /// </summary>
        private AuthenticatedStream AuthStream
        {
            get
            {
                return (AuthenticatedStream)Stream;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return AuthStream.IsAuthenticated;
            }
        }
        public bool IsEncrypted
        {
            get
            {
                return AuthStream.IsEncrypted;
            }
        }
        public bool IsMutuallyAuthenticated
        {
            get
            {
                return AuthStream.IsMutuallyAuthenticated;
            }
        }
        public bool IsServer
        {
            get
            {
                return AuthStream.IsServer;
            }
        }
        public bool IsSigned
        {
            get
            {
                return AuthStream.IsSigned;
            }
        }
        public bool LeaveInnerStreamOpen
        {
            get
            {
                return AuthStream.LeaveInnerStreamOpen;
            }
        }

        /// <summary>
        /// With this constructor the stream is not typed as AuthenticatedStream, so subclasses must
        /// ensure the cast in AuthStream holds.
        /// </summary>
        protected FxAuthenticatedStreamWrapper() : base() { }
        protected FxAuthenticatedStreamWrapper(AuthenticatedStream stream) : base(stream) { }
    }
}
