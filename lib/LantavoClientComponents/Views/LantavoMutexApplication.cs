using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using De.Lantavo.Client.XamlTools;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// An application that runs once per machine (a named mutex). At start it awaits
    /// HandleStartupAsync: an exit code ends the program with it, else the main window opens.
    /// </summary>
    public abstract class LantavoMutexApplication<TMainWindow> : Application
        where TMainWindow : Window, new()
    {
        private static Mutex _mutex;
        private static bool _mutexCreated;

        /// <summary>
        /// Exit codes of the program; Normal is 0.
        /// </summary>
        protected enum ExitCode
        {
            Normal,
            Error,
            CommandLineError,
            InvalidArgumentError,
            LookupParameterError
        }

        /// <summary>
        /// The name of the mutex, set by TryCreateMutex ("Global\" and the assembly name).
        /// </summary>
        protected static string MutexName { get; private set; }

        /// <summary>
        /// The command line arguments without the program.
        /// </summary>
        protected static IReadOnlyList<string> CommandLineArguments { get; } = Environment.GetCommandLineArgs().Skip( 1 ).ToList();

        /// <summary>
        /// Creates the mutex of the assembly; false when another instance holds it. When it was
        /// created and a splash image (a resource of the assembly) is given, shows that image
        /// until the application has started.
        /// </summary>
        protected static bool TryCreateMutex( Assembly assembly, string splashScreenImageFile )
        {
            MutexName = @"Global\" + assembly.GetName().Name;
            _mutex = new Mutex( true, MutexName, out _mutexCreated );

            if( _mutexCreated && splashScreenImageFile != null )
            {
                try
                {
                    new SplashScreen( assembly, splashScreenImageFile ).Show( true );
                }
                catch( IOException )
                {
                    // Without the image the program starts without a splash screen.
                }
            }

            return _mutexCreated;
        }

        protected static bool IsNormalOrNoExitCode( ExitCode? exitCode )
        {
            return exitCode is null or ExitCode.Normal;
        }

        /// <summary>
        /// E.g. "none" or "2 (CommandLineError)".
        /// </summary>
        protected static string GetExitCodeExplanation( ExitCode? exitCode )
        {
            return exitCode is null ? "none" : $"{(int)exitCode} ({exitCode})";
        }

        /// <summary>
        /// The exit code to end the program with, or null to open the main window.
        /// </summary>
        protected virtual Task<int?> HandleStartupAsync()
        {
            return Task.FromResult<int?>( null );
        }

        /// <summary>
        /// A second instance ends at once with ExitCode.Error.
        /// </summary>
        protected override async void OnStartup( StartupEventArgs e )
        {
            base.OnStartup( e );

            if( !_mutexCreated )
            {
                Shutdown( (int)ExitCode.Error );
                return;
            }

            // The wait cursor shows while a LantavoWaitCurser scope is open.
            LantavoWaitCurser.BusyChanged += ( sender, args ) => Dispatcher.InvokeAsync( () => Mouse.OverrideCursor = LantavoWaitCurser.IsBusy ? Cursors.Wait : null );

            var exitCode = await HandleStartupAsync();

            if( exitCode != null )
            {
                Shutdown( exitCode.Value );
                return;
            }

            MainWindow = new TMainWindow();
            MainWindow.Show();
        }
    }
}
