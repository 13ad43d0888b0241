using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Runs actions on the UI thread; implemented by the view side.
    /// </summary>
    public interface ILantavoDispatcher
    {
        Task InvokeAsync( Action action );
    }

    /// <summary>
    /// Runs actions on the dispatcher handed in by the application; without one, at once on the
    /// calling thread.
    /// </summary>
    public static class LantavoDispatcherHelper
    {
        private static ILantavoDispatcher _dispatcher;

        public static void Initialize( ILantavoDispatcher dispatcher )
        {
            _dispatcher = dispatcher;
        }

        public static Task RunNormalPriorityAsync( Action action )
        {
            if( _dispatcher != null )
            {
                return _dispatcher.InvokeAsync( action );
            }
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch( Exception ex )
            {
                return Task.FromException( ex );
            }
        }

        public static async Task<T> RunNormalPriorityAsync<T>( Func<T> func )
        {
            T result = default( T );
            await RunNormalPriorityAsync( () => { result = func(); } ).ConfigureAwait( false );
            return result;
        }
    }
}
