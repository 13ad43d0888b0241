using System;
using System.Threading;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Marks a busy scope until disposed. The view side shows the wait cursor while IsBusy is true
    /// (BusyChanged tells when that changes). The second constructor also lets the caller offer a
    /// cancel for the scope.
    /// </summary>
    public sealed class LantavoWaitCurser : IDisposable
    {
        private static int _count;
        private readonly Action _hideCancel;
        private int _disposed;

        public LantavoWaitCurser()
        {
            Enter();
        }

        /// <summary>
        /// Calls showCancel now and hideCancel on dispose.
        /// </summary>
        public LantavoWaitCurser( Action showCancel, Action hideCancel )
        {
            showCancel?.Invoke();
            _hideCancel = hideCancel;
            Enter();
        }

        /// <summary>
        /// Raised, on the thread that opens the first or closes the last scope, when IsBusy changes.
        /// </summary>
        public static event EventHandler BusyChanged;

        public static bool IsBusy => Volatile.Read( ref _count ) > 0;

        private static void Enter()
        {
            if( Interlocked.Increment( ref _count ) == 1 )
            {
                BusyChanged?.Invoke( null, EventArgs.Empty );
            }
        }

        public void Dispose()
        {
            if( Interlocked.Exchange( ref _disposed, 1 ) == 1 )
            {
                return;
            }
            try
            {
                _hideCancel?.Invoke();
            }
            finally
            {
                if( Interlocked.Decrement( ref _count ) == 0 )
                {
                    BusyChanged?.Invoke( null, EventArgs.Empty );
                }
            }
        }
    }
}
