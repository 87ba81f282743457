/*
 * Abstracts a mutex that can be waited on and released, and a factory that creates new mutexes or
 * opens existing named ones.
 */
using System;

namespace Hawk.Synthetic.Agent.Foundation.Tasks.Interfaces
{
    public interface IMutex : IDisposable
    {
        bool WaitOne();
        void ReleaseMutex();
    }

    public interface IMutexFactory
    {
        IMutex CreateMutex(bool initiallyOwned, string name = null);
        IMutex OpenExisting(string name);
    }
}
