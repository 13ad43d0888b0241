/*
 * Every trace call formats its message, stamps it with local time and a level, and hands the line
 * to Write. Until Init supplies a LantavoTracerCore, lines go only to System.Diagnostics.Trace.
 * After Init, the core sends each line to Trace and also appends it to a log file under the local
 * application data folder. Init therefore has to run early for lines to reach the file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Writes timestamped trace lines to the log file and to System.Diagnostics.Trace.
    /// </summary>
    public class LantavoTracerCore
    {
        /// <summary>
        /// Serializes the file appends, so lines written by concurrent threads do not interleave;
        /// the Trace output stays outside the lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _path;

        public LantavoTracerCore()
        {
            string folder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Lantavo" );
            // CreateDirectory does nothing when the folder already exists, so constructing a
            // second core is harmless.
            Directory.CreateDirectory( folder );
            _path = Path.Combine( folder, "TrackSystem.log" );
        }

        public void Write( string line )
        {
            Trace.WriteLine( line );
            lock( _lock )
            {
                try
                {
                    File.AppendAllText( _path, line + Environment.NewLine );
                }
                catch( IOException ex )
                {
                    Trace.WriteLine( ex.Message );
                }
            }
        }
    }

    /// <summary>
    /// Static trace entry points; before Init lines go to System.Diagnostics.Trace only.
    /// </summary>
    public static class LantavoTracer
    {
        private static LantavoTracerCore _core;

        /// <summary>
        /// Replaces the core used by every later call; passing null returns to Trace-only output.
        /// </summary>
        public static void Init( LantavoTracerCore core )
        {
            _core = core;
        }

        /// <summary>
        /// Formats like string.Format; without args the format is returned unchanged.
        /// </summary>
        public static string Format( string format, params object[] args )
        {
            return Format( CultureInfo.InvariantCulture, format, args );
        }

        internal static string Format( IFormatProvider provider, string format, object[] args )
        {
            // Without args, braces are not parsed, so Format("a{b}") returns "a{b}" as is. With
            // args, the invariant culture applies, so Format("{0}", 1.5) gives "1.5".
            return args == null || args.Length == 0 ? format : string.Format( provider, format, args );
        }

        public static void TraceException( Exception ex )
        {
            Write( "Exception", ex?.ToString() );
        }

        public static void TraceException( Exception ex, string format, params object[] args )
        {
            // The exception is appended through its ToString; a null exception leaves nothing
            // after the ": ".
            Write( "Exception", Format( format, args ) + ": " + ex );
        }

        public static void TraceInfo( string format, params object[] args )
        {
            Write( "Info", Format( format, args ) );
        }

        public static void TraceWarning( string format, params object[] args )
        {
            Write( "Warning", Format( format, args ) );
        }

        public static void TraceError( string format, params object[] args )
        {
            Write( "Error", Format( format, args ) );
        }

        public static void TraceDebug( string format, params object[] args )
        {
            Write( "Debug", Format( format, args ) );
        }

        public static void TraceThisCannotHappen( string format, params object[] args )
        {
            Write( "CannotHappen", Format( format, args ) );
        }

        private static void Write( string level, string message )
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            if( _core == null )
            {
                Trace.WriteLine( line );
            }
            else
            {
                _core.Write( line );
            }
        }
    }
}
