using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.CardReader
{
    /// <summary>
    /// Card reader provider over PC/SC: winscard.dll on Windows, libpcsclite.so.1 on Linux. Card ids
    /// and MIFARE Classic 1K data are read with the readers' pseudo-APDUs; ids are given as hex
    /// text, data as text.
    /// </summary>
    public class LantavoWinScardReaderProvider : LantavoModelBase, ILantavoCardReaderProvider
    {
        private const string WinScard = "winscard";
        private const int Success = 0;
        private const int Timeout = unchecked( (int)0x8010000A );
        private const int StateChanged = 0x2;
        private const int StateUnknownOrUnavailable = 0xC;
        private const int StatePresent = 0x20;

        // DWORD is 32 bits in winscard and unsigned long in pcsclite on Linux. SCARD_READERSTATE starts
        // with two pointers and then the DWORDs current state, event state and ATR length.
        private static readonly int DwordSize = OperatingSystem.IsWindows() ? 4 : nint.Size;
        private static readonly nint Library;

        private readonly object _cardLock = new object();
        private List<string> _availableReaders = new List<string>();
        private string _currentReader;
        private bool _cardReaderOnline;
        private CancellationTokenSource _watch;
        private Task _watchTask;

        static LantavoWinScardReaderProvider()
        {
            NativeLibrary.TryLoad( OperatingSystem.IsWindows() ? "winscard.dll" : "libpcsclite.so.1", out Library );
            NativeLibrary.SetDllImportResolver( typeof( LantavoWinScardReaderProvider ).Assembly, ( name, assembly, path ) => name == WinScard ? Library : 0 );
        }

        /// <summary>
        /// Lists the readers and watches the automatic one from the start.
        /// </summary>
        public LantavoWinScardReaderProvider()
        {
            Initialize( null, default );
        }

        public event EventHandler<CardFoundEventArgs> CardFound;

        public List<string> AvailableReaders => _availableReaders;

        public string CurrentReader => _currentReader;

        public bool CardReaderOnline => _cardReaderOnline;

        /// <summary>
        /// Lists the readers, chooses one and watches it for cards on a background loop; the card type
        /// changes nothing, as ids and data are read alike for all types.
        /// </summary>
        public void Initialize( string readerName, LantavoCardType cardType )
        {
            _watch?.Cancel();
            _watchTask?.Wait( 2000 );
            var readers = Use( ListReaders ) ?? new List<string>();
            SetField( ref _availableReaders, readers.SequenceEqual( _availableReaders ) ? _availableReaders : readers, nameof( AvailableReaders ) );
            SetField( ref _currentReader, readers.Contains( readerName ) ? readerName
                : readerName == null ? readers.FirstOrDefault( HasCard ) ?? readers.FirstOrDefault() : null, nameof( CurrentReader ) );
            SetField( ref _cardReaderOnline, CurrentReader != null, nameof( CardReaderOnline ) );
            if( CurrentReader != null )
            {
                var reader = CurrentReader;
                var token = ( _watch = new CancellationTokenSource() ).Token;
                _watchTask = Task.Run( () => Watch( reader, token ) );
            }
        }

        public string ReadCurrentCardId()
        {
            return WithCard( transmit => transmit( [ 0xFF, 0xCA, 0, 0, 0 ] ) is byte[] id ? Convert.ToHexString( id ) : null );
        }

        /// <summary>
        /// Authenticates the sector with key A, key B or A and then B, and reads the blocks that hold
        /// the bytes startIndex to endIndex of the sector.
        /// </summary>
        public Task<string> ReadData( int sector, int startIndex, int endIndex, LantavoCardKeyMode keyMode, string keyA, string keyB )
        {
            return Task.Run( () => WithCard( transmit =>
            {
                if( sector < 0 || sector > 15 || startIndex < 0 || endIndex < startIndex || endIndex > 63 )
                {
                    return null;
                }
                // Key mode KeyA (0) takes the first key, KeyB (1) the second, BothKeys either.
                var keys = new[] { ( Type: 0x60, Key: keyA ), ( Type: 0x61, Key: keyB ) }
                    .Where( ( k, i ) => keyMode == LantavoCardKeyMode.BothKeys || (int)keyMode == i );
                var firstBlock = (byte)( sector * 4 + startIndex / 16 );
                if( !keys.Any( k => k.Key != null
                    && transmit( [ 0xFF, 0x82, 0, 0, 6, .. Convert.FromHexString( k.Key ) ] ) != null
                    && transmit( [ 0xFF, 0x86, 0, 0, 5, 1, 0, firstBlock, (byte)k.Type, 0 ] ) != null ) )
                {
                    return null;
                }
                var blocks = Enumerable.Range( startIndex / 16, endIndex / 16 - startIndex / 16 + 1 )
                    .Select( block => transmit( [ 0xFF, 0xB0, 0, (byte)( sector * 4 + block ), 16 ] ) ).ToList();
                return blocks.Contains( null ) ? null
                    : Encoding.ASCII.GetString( blocks.SelectMany( b => b ).Skip( startIndex % 16 ).Take( endIndex - startIndex + 1 ).ToArray() );
            } ) );
        }

        /// <summary>
        /// Raises CardFound when a card appears; a new context after an error outlives a restarted service.
        /// </summary>
        private void Watch( string reader, CancellationToken token )
        {
            var state = 0;
            var last = 0;
            while( !token.IsCancellationRequested )
            {
                Use( context =>
                {
                    while( !token.IsCancellationRequested && GetStatus( context, reader, ref state, 250 ) is Success or Timeout )
                    {
                        SetField( ref _cardReaderOnline, ( state & StateUnknownOrUnavailable ) == 0, nameof( CardReaderOnline ) );
                        // The upper 16 bits count the card events, so a card swapped between two waits is new too.
                        if( ( state & StatePresent ) != 0 && ( ( last & StatePresent ) == 0 || state >> 16 != last >> 16 )
                            && ReadCurrentCardId() is string id )
                        {
                            CardFound?.Invoke( this, new CardFoundEventArgs( id ) );
                        }
                        last = state;
                    }
                    return true;
                } );
                SetField( ref _cardReaderOnline, false, nameof( CardReaderOnline ) );
                token.WaitHandle.WaitOne( 1000 );
            }
        }

        /// <summary>
        /// Connects to the card on the current reader and runs the work with a transmit function that
        /// answers the response data on status 90 00, else null.
        /// </summary>
        private string WithCard( Func<Func<byte[], byte[]>, string> work )
        {
            var reader = CurrentReader;
            return reader == null ? null : Use( context =>
            {
                lock( _cardLock )
                {
                    nint card = 0, protocol = 0;
                    if( SCardConnect( context, reader, 2, 3, ref card, ref protocol ) != Success )
                    {
                        return null;
                    }
                    try
                    {
                        var pci = NativeLibrary.GetExport( Library, protocol == 1 ? "g_rgSCardT0Pci" : "g_rgSCardT1Pci" );
                        return work( apdu =>
                        {
                            var answer = new byte[ 258 ];
                            nint length = answer.Length;
                            return SCardTransmit( card, pci, apdu, apdu.Length, 0, answer, ref length ) == Success
                                && length >= 2 && answer[ length - 2 ] == 0x90 && answer[ length - 1 ] == 0
                                ? answer[ ..(int)( length - 2 ) ] : null;
                        } );
                    }
                    finally
                    {
                        SCardDisconnect( card, 0 );
                    }
                }
            } );
        }

        /// <summary>
        /// Runs the work with a new PC/SC context; without the service or its library it answers default.
        /// </summary>
        private static T Use<T>( Func<nint, T> work )
        {
            nint context = 0;
            try
            {
                return SCardEstablishContext( 2, 0, 0, ref context ) == Success ? work( context ) : default;
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
                return default;
            }
            finally
            {
                if( context != 0 )
                {
                    SCardReleaseContext( context );
                }
            }
        }

        private static List<string> ListReaders( nint context )
        {
            nint length = 0;
            var names = new byte[ SCardListReaders( context, null, null, ref length ) == Success ? length : 0 ];
            return names.Length > 0 && SCardListReaders( context, null, names, ref length ) == Success
                ? Encoding.UTF8.GetString( names, 0, (int)length ).Split( '\0', StringSplitOptions.RemoveEmptyEntries ).ToList()
                : new List<string>();
        }

        private static bool HasCard( string reader )
        {
            var state = 0;
            return Use( context => GetStatus( context, reader, ref state, 0 ) == Success && ( state & StatePresent ) != 0 );
        }

        /// <summary>
        /// Waits up to timeout ms for the reader's state to differ from the known state and stores the new one.
        /// </summary>
        private static int GetStatus( nint context, string reader, ref int state, int timeout )
        {
            var name = Marshal.StringToHGlobalAnsi( reader );
            try
            {
                var readerState = new byte[ 128 ];
                MemoryMarshal.Write( readerState, in name );
                MemoryMarshal.Write( readerState.AsSpan( 2 * nint.Size ), in state );
                var result = SCardGetStatusChange( context, timeout, readerState, 1 );
                if( result == Success )
                {
                    state = MemoryMarshal.Read<int>( readerState.AsSpan( 2 * nint.Size + DwordSize ) ) & ~StateChanged;
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal( name );
            }
        }

        [DllImport( WinScard )]
        private static extern int SCardEstablishContext( nint scope, nint reserved1, nint reserved2, ref nint context );

        [DllImport( WinScard )]
        private static extern int SCardReleaseContext( nint context );

        [DllImport( WinScard, CharSet = CharSet.Ansi )]
        private static extern int SCardListReaders( nint context, string groups, [Out] byte[] readers, ref nint length );

        [DllImport( WinScard, CharSet = CharSet.Ansi )]
        private static extern int SCardGetStatusChange( nint context, nint timeout, [In, Out] byte[] readerStates, nint count );

        [DllImport( WinScard, CharSet = CharSet.Ansi )]
        private static extern int SCardConnect( nint context, string reader, nint shareMode, nint protocols, ref nint card, ref nint protocol );

        [DllImport( WinScard )]
        private static extern int SCardTransmit( nint card, nint sendPci, byte[] send, nint sendLength, nint receivePci, [Out] byte[] receive, ref nint receiveLength );

        [DllImport( WinScard )]
        private static extern int SCardDisconnect( nint card, nint disposition );
    }
}
