/*
 * Builds a slim ASP.NET Core app whose JSON options take the field handling and converters of
 * LantavoConnectionController.JsonOptions. It loads its state from the seed file beside the
 * assembly and maps each route onto a LantavoServerState method. Status and authenticate are
 * mapped outside the /api group, whose filter checks the bearer token before any other route runs.
 * The named mutex is created unowned and disposed when the app stops, and the reboot route only
 * logs the request and answers true.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using LantavoClientComponentsPortable.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Stand-in for the Lantavo server: JSON over HTTP, one endpoint per controller operation,
    /// state in memory seeded from LantavoServerSeed.json. Every /api call except status and
    /// authenticate needs the session token (Authorization: Bearer), else it answers 401. While
    /// it runs it holds the mutex by which clients find a local standalone server.
    /// </summary>
    public static class LantavoServer
    {
        public const string StandaloneMutexName = "Global\\LantavoOfflineServer(Standalone)";

        public static async Task Main( string[] args )
        {
            await using var app = Create( args );
            await app.RunAsync();
        }

        /// <summary>
        /// Builds the server; the URL comes from the arguments (--urls http://127.0.0.1:5080).
        /// Start it with StartAsync or RunAsync.
        /// </summary>
        public static WebApplication Create( params string[] args )
        {
            var builder = WebApplication.CreateSlimBuilder( args );
            builder.Logging.AddFilter( "Microsoft.AspNetCore", LogLevel.Warning );
            builder.Services.ConfigureHttpJsonOptions( options =>
            {
                options.SerializerOptions.IncludeFields = LantavoConnectionController.JsonOptions.IncludeFields;
                foreach( var converter in LantavoConnectionController.JsonOptions.Converters )
                {
                    options.SerializerOptions.Converters.Add( converter );
                }
            } );
            var app = builder.Build();
            var state = LantavoServerState.Load( Path.Combine( AppContext.BaseDirectory, "LantavoServerSeed.json" ) );
            var mutex = new Mutex( false, StandaloneMutexName );
            app.Lifetime.ApplicationStopped.Register( mutex.Dispose );

            app.MapGet( "/api/status", () => Results.Json( typeof( LantavoServer ).Assembly.GetName().Version?.ToString() ) );
            app.MapPost( "/api/authenticate", ( LantavoCredential credential ) =>
                state.Authenticate( credential ) is LantavoAuthentication authentication ? Results.Ok( authentication ) : Results.Unauthorized() );

            var api = app.MapGroup( "/api" ).AddEndpointFilter( async ( context, next ) =>
                state.HasSession( context.HttpContext.Request.Headers.Authorization ) ? await next( context ) : Results.Unauthorized() );
            api.MapGet( "/features", state.GetFeatures );
            api.MapGet( "/roles", state.GetRoles );
            api.MapPost( "/roles", state.SaveRoles );
            api.MapPost( "/roles/delete", state.DeleteRoles );
            api.MapGet( "/users", state.GetUsers );
            api.MapPost( "/users", state.SaveUsers );
            api.MapPost( "/users/delete", state.DeleteUsers );
            api.MapGet( "/accountingfields", state.GetAccountingFields );
            api.MapPost( "/accountingfields/{tagId}/items", state.SaveAccountingItems );
            api.MapPost( "/accountingfields/{tagId}/items/delete", state.DeleteAccountingItems );
            api.MapGet( "/useraccountingsetting", state.GetUserAccountingSetting );
            api.MapPut( "/useraccountingsetting", state.UpdateUserAccountingSetting );
            api.MapGet( "/domaingroups", state.GetDomainGroups );
            api.MapPost( "/domainconnection", LantavoServerState.CheckDomainConnectionAsync );
            api.MapPost( "/certificate", ( [FromBody] byte[] certificate ) =>
            {
                try
                {
                    return Results.Ok( LantavoServerState.InstallCertificate( certificate ) );
                }
                catch( CryptographicException ex )
                {
                    return Results.BadRequest( ex.Message );
                }
            } );
            api.MapGet( "/setting", state.GetSetting );
            api.MapPut( "/setting", state.UpdateSetting );
            api.MapPut( "/setting/cardreader", state.UpdateCardReaderSetting );
            api.MapGet( "/domaininformation", state.GetDomainInformation );
            api.MapPost( "/domain/join", ( string domainName, LantavoSecureUserSetting user ) => state.JoinDomain( domainName, user ) );
            api.MapPost( "/domain/leave", state.LeaveDomain );
            api.MapPost( "/reboot", ( bool force ) =>
            {
                app.Logger.LogInformation( "Reboot requested (force: {Force}).", force );
                return true;
            } );
            return app;
        }
    }
}
