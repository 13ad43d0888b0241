using System;
using System.Windows;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// At most one open window of type TWindow, owned by the main window.
    /// </summary>
    public static class LantavoWindowSingleton<TWindow>
        where TWindow : Window
    {
        private static TWindow _window;

        /// <summary>
        /// Activates the open window; else creates one (also through a non-public constructor),
        /// lets prepareWindow(window, created) prepare it and shows it, modal when showDialog.
        /// The result of a modal window, else null.
        /// </summary>
        public static bool? CreateOrActivateOwnedByMainWindow( bool showDialog = false, Action<TWindow, bool> prepareWindow = null )
        {
            if( _window != null )
            {
                prepareWindow?.Invoke( _window, false );
                _window.Activate();
                return null;
            }

            var window = (TWindow)Activator.CreateInstance( typeof( TWindow ), true );
            var mainWindow = Application.Current?.MainWindow;

            if( mainWindow != null && mainWindow != window && mainWindow.IsLoaded )
            {
                window.Owner = mainWindow;
            }

            window.Closed += ( s, e ) => _window = null;
            _window = window;

            prepareWindow?.Invoke( window, true );

            if( showDialog )
            {
                return window.ShowDialog();
            }

            window.Show();
            return null;
        }
    }
}
