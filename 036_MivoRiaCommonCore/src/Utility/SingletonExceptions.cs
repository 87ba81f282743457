using System;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Exception thrown when a singleton is initialized more than once.
    /// </summary>
    public class SingletonAlreadyInitializedException : Exception
    {
        public SingletonAlreadyInitializedException()
        {
        }

        /// <summary>
        /// A null or empty name is replaced so the message always names something.
        /// </summary>
        public SingletonAlreadyInitializedException(string singletonName) : base("The '" + (!String.IsNullOrEmpty( singletonName ) ? singletonName : "(unknown singleton)") + "' has already been initialized.")
        {
        }
    }

    /// <summary>
    /// Exception thrown when a singleton is used without being initialized.
    /// </summary>
    public class SingletonNotInitializedException : Exception
    {
        public SingletonNotInitializedException()
        {
        }

        /// <summary>
        /// Same fallback as the already-initialized exception.
        /// </summary>
        public SingletonNotInitializedException(string singletonName) : base("The '" + (!String.IsNullOrEmpty( singletonName ) ? singletonName : "(unknown singleton)") + "' has not been initialized.")
        {
        }
    }
}
