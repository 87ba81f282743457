/*
 * Creates or opens OS mutexes, then hands each one to the container, which returns it wrapped as
 * IMutex.
 */
using System;
using System.Threading;
using Autofac;
using Hawk.Synthetic.Agent.Foundation.Tasks.Interfaces;

namespace Hawk.Synthetic.Agent.Foundation.Tasks.Internal
{
    internal class ObjectFactory : IMutexFactory
    {
        public ObjectFactory(ILifetimeScope scope)
        {
            Scope = scope ?? throw new ArgumentNullException(nameof(scope));
        }

        IMutex IMutexFactory.CreateMutex(bool initiallyOwned, string name)
        {
            var mutex = new Mutex(initiallyOwned, name);
            // The TypedParameter gives the wrapper's constructor this exact Mutex instead of
            // letting the container build one.
            return Scope.Resolve<IMutex>(new TypedParameter(typeof(Mutex), mutex));
        }

        IMutex IMutexFactory.OpenExisting(string name)
        {
            // Throws if no mutex with this name exists.
            var mutex = Mutex.OpenExisting(name);
            return Scope.Resolve<IMutex>(new TypedParameter(typeof(Mutex), mutex));
        }

        protected ILifetimeScope Scope { get; }
    }
}
