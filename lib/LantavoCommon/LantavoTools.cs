using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Small static helpers for formatting, raising events and mapping states.
    /// </summary>
    public static class LantavoNewToolsPortable
    {
        public static string ExceptionFormat( string format, params object[] args )
        {
            return LantavoTracer.Format( format, args );
        }

        public static void Raise( PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e )
        {
            handler?.Invoke( sender, e );
        }

        public static LantavoConnectionTestState ConnectionStateToConnectionTestStatus( LantavoConnectionState state )
        {
            switch( state )
            {
                case LantavoConnectionState.Connecting:
                    return LantavoConnectionTestState.IsBusy;
                case LantavoConnectionState.Connected:
                    return LantavoConnectionTestState.IsOk;
                case LantavoConnectionState.Failed:
                    return LantavoConnectionTestState.IsError;
                default:
                    return LantavoConnectionTestState.Unknown;
            }
        }
    }

    /// <summary>
    /// Texts of the common library, in the current culture.
    /// </summary>
    public static class LantavoCommonResource
    {
        /// <summary>
        /// Format string; {0} is the name of the type whose singleton is missing.
        /// </summary>
        public static string SingletonNotInitialized => LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey( "LantavoCommonResource.SingletonNotInitialized" );
    }

    /// <summary>
    /// Observable collection that can be stored as a data member.
    /// </summary>
    public class LantavoObservableCollection<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// Compares items by a key taken from them.
    /// </summary>
    public class LantavoTransformationComparer<T, TKey> : IEqualityComparer<T>
    {
        private readonly Func<T, TKey> _transformation;

        public LantavoTransformationComparer( Func<T, TKey> transformation )
        {
            _transformation = transformation;
        }

        public bool Equals( T x, T y )
        {
            if( x == null || y == null )
            {
                return x == null && y == null;
            }
            return EqualityComparer<TKey>.Default.Equals( _transformation( x ), _transformation( y ) );
        }

        public int GetHashCode( T obj )
        {
            return obj == null ? 0 : _transformation( obj )?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Extensions for events, tasks and exceptions.
    /// </summary>
    public static class LantavoExtensions
    {
        public static void Raise<T>( this EventHandler<T> handler, object sender, T e )
        {
            handler?.Invoke( sender, e );
        }

        /// <summary>
        /// Lets the task run without waiting for it; a fault is traced with the caller info.
        /// </summary>
        public static void WaitNot( this Task task, string callerInfo )
        {
            task.ContinueWith( t => LantavoTracer.TraceException( t.Exception, "Task of {0} failed", callerInfo ), TaskContinuationOptions.OnlyOnFaulted );
        }

        /// <summary>
        /// Sets the result after the timeout unless the source has completed before; returns the source's task.
        /// </summary>
        public static Task<T> TrySetResultAfterTimeout<T>( this TaskCompletionSource<T> source, T result, int milliseconds )
        {
            Task.Delay( milliseconds ).ContinueWith( _ => source.TrySetResult( result ) );
            return source.Task;
        }

        public static string MessageAndType( this Exception exception )
        {
            return $"{exception.Message} ({exception.GetType().Name})";
        }
    }
}
