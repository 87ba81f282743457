/*
 * Pins an object through a GCHandle so that its fixed address can be passed as an IntPtr by
 * implicit conversion. The pin lasts until Dispose or the finalizer frees the handle. The disposed
 * flag stops the handle from being freed twice.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace MivoRia.Common.Core.Web
{
    internal class AutoPinner : IDisposable
    {
        GCHandle handle;
        bool disposed = false;

        public AutoPinner(Object obj)
        {
            handle = GCHandle.Alloc(obj, GCHandleType.Pinned);
        }
        public static implicit operator IntPtr(AutoPinner ap)
        {
            return ap.handle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                handle.Free();
                this.disposed = true;
            }
        }

        ~AutoPinner()
        {
            Dispose(false);
        }
    }
}
