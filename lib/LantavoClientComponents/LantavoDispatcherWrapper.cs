using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Runs actions on the dispatcher of the WPF application.
    /// </summary>
    public class LantavoDispatcherWrapper : ILantavoDispatcher
    {
        private readonly Dispatcher _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public Task InvokeAsync( Action action )
        {
            return _dispatcher.InvokeAsync( action, DispatcherPriority.Normal ).Task;
        }
    }
}
