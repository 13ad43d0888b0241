using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace LantavoClientComponentsPortable.Controllers
{
    /// <summary>
    /// Logs on to the server of the active connection setting (again whenever another one becomes
    /// active) and carries the calls of the other controllers to it as JSON over HTTP, with the
    /// session token once a user is authenticated.
    /// </summary>
    public abstract class LantavoConnectionController : LantavoModelBase, ILantavoConnectionController
    {
        /// <summary>
        /// The JSON form client and server exchange (the server stand-in uses the same).
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions( JsonSerializerDefaults.Web )
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private const int LogOnRetryMilliseconds = 5000;

        private readonly HttpClient _httpClient = new HttpClient();
        private readonly TaskCompletionSource<bool> _connectionFinalization = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
        private readonly List<Func<Task>> _sessionLoaders = new List<Func<Task>>();
        private readonly LantavoWpfClientSettingBase _clientSetting;
        private int _logOnGeneration;
        private bool _isLoggedOn;
        private Tuple<string, object[]> _serverStatusTextTuple;
        private string _sessionToken;

        protected LantavoConnectionController( LantavoWpfClientSettingBase clientSetting )
        {
            _clientSetting = clientSetting;
            _clientSetting.PropertyChanged += ( sender, e ) =>
            {
                if( e.PropertyName == nameof( LantavoWpfClientSettingBase.ActiveConnectionSetting ) )
                {
                    LogOnAsync().WaitNot( nameof( LantavoConnectionController ) );
                }
            };
        }

        public event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;

        /// <summary>
        /// Raised on every call the server refuses with 401.
        /// </summary>
        internal event EventHandler UserAuthenticationRequired;

        public Task ConstructorFinalizationTask => Task.CompletedTask;

        public Task ConnectionFinalizationTask => _connectionFinalization.Task;

        public bool IsLoggedOn
        {
            get { return _isLoggedOn; }
            private set { SetField( ref _isLoggedOn, value ); }
        }

        public Tuple<string, object[]> ServerStatusTextTuple
        {
            get { return _serverStatusTextTuple; }
            private set { SetField( ref _serverStatusTextTuple, value ); }
        }

        /// <summary>
        /// Logs on to the active connection's server, retrying every few seconds until it answers
        /// or another connection becomes active. Ends the session of the former server.
        /// </summary>
        internal async Task LogOnAsync()
        {
            var generation = Interlocked.Increment( ref _logOnGeneration );
            _sessionToken = null;
            IsLoggedOn = false;
            while( generation == _logOnGeneration )
            {
                var connection = _clientSetting.ActiveConnectionSetting;
                if( connection == null )
                {
                    ServerStatusTextTuple = null;
                    return;
                }
                ServerStatusTextTuple = Tuple.Create( "_ServerStatus_Connecting", new object[] { connection.DisplayName, connection.ServerHost } );
                try
                {
                    var version = await SendAsync<string>( HttpMethod.Get, "api/status" ).ConfigureAwait( false );
                    if( generation == _logOnGeneration )
                    {
                        ServerStatusTextTuple = Tuple.Create( "_ServerStatus_Connected", new object[] { connection.DisplayName, version } );
                        IsLoggedOn = true;
                        _connectionFinalization.TrySetResult( true );
                        LogOnSuccessful?.Invoke( this, new LantavoLogOnSuccessfulEventArgs() );
                    }
                    return;
                }
                catch( Exception ex ) when( ex is HttpRequestException || ex is OperationCanceledException )
                {
                    LantavoTracer.TraceWarning( "Log-on to {0} failed: {1}", connection.ServerHost, ex.Message );
                    ServerStatusTextTuple = Tuple.Create( "_ServerStatus_ConnectionFailed", new object[] { connection.DisplayName, connection.ServerHost } );
                }
                await Task.Delay( LogOnRetryMilliseconds ).ConfigureAwait( false );
            }
        }

        /// <summary>
        /// Registers what a controller loads when a session starts.
        /// </summary>
        internal void AddSessionLoader( Func<Task> loader )
        {
            _sessionLoaders.Add( loader );
        }

        /// <summary>
        /// Takes the token of an authenticated user and lets every controller load its data.
        /// </summary>
        internal async Task StartSessionAsync( string sessionToken )
        {
            _sessionToken = sessionToken;
            foreach( var loader in _sessionLoaders )
            {
                await loader();
            }
        }

        /// <summary>
        /// Sends the body as JSON to the path on the active connection's server and reads the
        /// answer. A refusal with 401 raises UserAuthenticationRequired; every failure throws
        /// HttpRequestException.
        /// </summary>
        internal async Task<T> SendAsync<T>( HttpMethod method, string path, object body = null )
        {
            var connection = _clientSetting.ActiveConnectionSetting ?? throw new HttpRequestException( "No active connection setting." );
            var server = new Uri( $"{( connection.UseSecuredConnection ? "https" : "http" )}://{connection.ServerHost}/" );
            using var request = new HttpRequestMessage( method, new Uri( server, path ) );
            if( body != null )
            {
                request.Content = JsonContent.Create( body, body.GetType(), options: JsonOptions );
            }
            if( _sessionToken != null )
            {
                request.Headers.Authorization = new AuthenticationHeaderValue( "Bearer", _sessionToken );
            }
            using var response = await _httpClient.SendAsync( request ).ConfigureAwait( false );
            if( response.StatusCode == HttpStatusCode.Unauthorized )
            {
                UserAuthenticationRequired?.Invoke( this, EventArgs.Empty );
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>( JsonOptions ).ConfigureAwait( false );
        }

        /// <summary>
        /// SendAsync for the callers that answer synchronously.
        /// </summary>
        internal T Send<T>( HttpMethod method, string path, object body = null )
        {
            return SendAsync<T>( method, path, body ).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The connection controller over the client setting of TSetting.
    /// </summary>
    public sealed class LantavoConnectionController<TSetting> : LantavoConnectionController
        where TSetting : LantavoWpfClientSettingBase
    {
        public LantavoConnectionController( ILantavoClientSettingController<TSetting> clientSettingController )
            : base( clientSettingController.ClientSetting )
        {
        }
    }
}
