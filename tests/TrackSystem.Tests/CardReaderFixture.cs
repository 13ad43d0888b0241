using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using De.Lantavo.CardReader;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// Starts pcscd (when it is not running) with its virtual reader before the program's card
    /// reader provider is created, which then watches that reader; presents cards through
    /// stubs/cardreader.
    /// </summary>
    public sealed class CardReaderFixture : IDisposable
    {
        public const string Reader = "Virtual PCD 00 00";
        private readonly Process _pcscd;
        private readonly string _script;

        public CardReaderFixture()
        {
            var root = new DirectoryInfo( AppContext.BaseDirectory );
            while ( !File.Exists( Path.Combine( root.FullName, "TrackSystem.sln" ) ) )
            {
                root = root.Parent;
            }
            _script = Path.Combine( root.FullName, "stubs", "cardreader", "vcard.py" );
            if ( !PcscdRuns() )
            {
                _pcscd = Start( "pcscd", "--foreground" );
                UsersJobTests.Until( PcscdRuns ).Wait();
            }
            Provider = LantavoTrackViewModelLocator.Kernel.Get<ILantavoCardReaderProvider>();
            Assert.Equal( Reader, Provider.CurrentReader );
        }

        private static bool PcscdRuns()
        {
            try
            {
                using var socket = new Socket( AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified );
                socket.Connect( new UnixDomainSocketEndPoint( "/run/pcscd/pcscd.comm" ) );
                return true;
            }
            catch ( SocketException )
            {
                return false;
            }
        }

        public ILantavoCardReaderProvider Provider { get; }

        /// <summary>
        /// Lays a card on the reader and waits until its id can be read; disposing the result takes
        /// it away and waits until it is gone.
        /// </summary>
        public IDisposable PresentCard( params string[] arguments )
        {
            var card = Start( "python3", arguments.Prepend( _script ).ToArray() );
            UsersJobTests.Until( () => Provider.ReadCurrentCardId() != null ).Wait();
            return new Removal( () =>
            {
                card.Kill();
                card.WaitForExit();
                UsersJobTests.Until( () => Provider.ReadCurrentCardId() == null ).Wait();
                // The virtual reader reports a gone card at its next presence poll (every 0.4 s); a
                // card presented before would be taken for the same card.
                Thread.Sleep( 1000 );
            } );
        }

        public void Dispose()
        {
            if ( _pcscd != null )
            {
                // A clean stop removes pcscd's socket and pid file, so a later start finds none.
                Process.Start( "kill", _pcscd.Id.ToString() ).WaitForExit();
                if ( !_pcscd.WaitForExit( 5000 ) )
                {
                    _pcscd.Kill();
                }
            }
        }

        private static Process Start( string fileName, params string[] arguments )
        {
            var info = new ProcessStartInfo( fileName, arguments ) { RedirectStandardOutput = true, RedirectStandardError = true };
            var process = Process.Start( info );
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private sealed class Removal : IDisposable
        {
            private readonly Action _remove;

            public Removal( Action remove )
            {
                _remove = remove;
            }

            public void Dispose()
            {
                _remove();
            }
        }
    }
}
