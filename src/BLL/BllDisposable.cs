using System;

namespace BLL
{
    // Base class of the business-logic classes (genfunction): IDisposable with the usual Dispose pattern.
    public abstract class BllDisposable : IDisposable
    {
        private bool mlDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool tlDisposing)
        {
            mlDisposed = true;
        }

        protected bool IsDisposed => mlDisposed;
    }
}
