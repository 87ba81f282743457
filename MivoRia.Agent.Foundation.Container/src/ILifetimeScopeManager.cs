using Autofac;
using Autofac.Core;

namespace MivoRia.Agent.Foundation.Container
{
    /// <summary>
    /// Manages the lifetime scopes of objects
    /// </summary>
    public interface ILifetimeScopeManager
    {
        /// <summary>
        /// Creates an instance of the concrete class in a new lifetime scope.
        /// </summary>
        /// <typeparam name="T">
        /// The concrete class to instantiate and track.
        /// </typeparam>
        /// <param name="scopeName">
        /// The name of the newly created lifetime scope.
        /// </param>
        /// <param name="parameters">
        /// These parameters are for the constructor invoked when instantiating an object. Anything declared
        /// as a lifetime scope dependency will be resolved using the new lifetime scope.
        /// </param>
        /// <returns>
        /// An instance of the concrete class
        /// </returns>
        T Create<T>(string scopeName, params Parameter[] parameters)
            where T : class;

        /// <summary>
        /// Creates an instance of the keyed type in a new lifetime scope.
        /// </summary>
        /// <typeparam name="T">
        /// The concrete class to instantiate and track.
        /// </typeparam>
        /// <param name="key">
        /// Key (service type, service key) to use to look up the service.
        /// </param>
        /// <param name="scopeName">
        /// The name of the newly created lifetime scope.
        /// </param>
        /// <param name="parameters">
        /// These parameters are for the constructor invoked when instantiating an object. Anything declared
        /// as a lifetime scope dependency will be resolved using the new lifetime scope.
        /// </param>
        /// <returns>
        /// An instance of the concrete class
        /// </returns>
        T CreateKeyed<T>(object key, string scopeName, params Parameter[] parameters)
            where T : class;

        /// <summary>
        /// Creates an instance of the named type in a new lifetime scope.
        /// </summary>
        /// <typeparam name="T">
        /// The concrete class to instantiate and track.
        /// </typeparam>
        /// <param name="name">
        /// The name of the registration.
        /// </param>
        /// <param name="scopeName">
        /// The name of the newly created lifetime scope.
        /// </param>
        /// <param name="parameters">
        /// These parameters are for the constructor invoked when instantiating an object. Anything declared
        /// as a lifetime scope dependency will be resolved using the new lifetime scope.
        /// </param>
        /// <returns>
        /// An instance of the concrete class
        /// </returns>
        T CreateNamed<T>(string name, string scopeName, params Parameter[] parameters)
            where T : class;

        /// <summary>
        /// Destroys the lifetime scope for the object.
        /// </summary>
        /// <param name="objectToCleanup">
        /// The object to cleanup.
        /// </param>
        /// <exception cref="System.InvalidOperationException">
        /// When attempting to cleanup an object that was not tracked by the container.
        /// </exception>
        void Cleanup(object objectToCleanup);
    }
}
