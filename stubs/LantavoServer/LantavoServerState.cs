/*
 * Load deserializes the seed, then re-links each role's features by Key and each user's roles by
 * Id to the instances in the lists, dropping any reference that matches none. Saving and deleting
 * roles or users repeat that re-linking, so the claims Authenticate derives follow the edits.
 * Authenticate adds a random 16-byte hex token to the session set, and HasSession accepts only a
 * "Bearer" header carrying one of those tokens. Save and Delete answer one (Id, success) pair per
 * requested item. The pair carries the Id that was sent, so a new item reports 0 or below even
 * though it is stored under the highest Id plus one (Ids 1 and 4 give 5; an empty list gives 1).
 * Installing a certificate only parses and disposes it, and the domain check only tries a TCP
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using LantavoClientComponentsPortable.Controllers;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The in-memory state of the server stand-in, seeded from a JSON file, with the operations
    /// the endpoints run. Answers are copies without passwords; every operation holds the lock.
    /// Users refer to the role instances, roles to the feature instances of this state.
    /// </summary>
    public class LantavoServerState
    {
        private readonly object _lock = new object();
        private readonly HashSet<string> _sessions = new HashSet<string>();

        public List<LantavoFeature> Features { get; set; } = new List<LantavoFeature>();
        public List<LantavoRole> Roles { get; set; } = new List<LantavoRole>();
        public List<LantavoUser> Users { get; set; } = new List<LantavoUser>();
        public List<LantavoAccountingFieldContainer> AccountingFields { get; set; } = new List<LantavoAccountingFieldContainer>();
        public List<string> DomainGroups { get; set; } = new List<string>();
        public LantavoUserAccountingSetting UserAccountingSetting { get; set; } = new LantavoUserAccountingSetting();
        public LantavoSetting Setting { get; set; } = new LantavoSetting();
        public LantavoDomainInformation DomainInformation { get; set; } = new LantavoDomainInformation();

        public static LantavoServerState Load( string path )
        {
            var state = JsonSerializer.Deserialize<LantavoServerState>( File.ReadAllText( path ), LantavoConnectionController.JsonOptions );
            state.Roles.ForEach( state.ResolveFeatures );
            state.Users.ForEach( state.ResolveRoles );
            return state;
        }

        /// <summary>
        /// The user (active, name matched without case, password equal), the keys of the features
        /// of its roles and a new session token; null if the credential doesn't match.
        /// </summary>
        public LantavoAuthentication Authenticate( LantavoCredential credential )
        {
            lock( _lock )
            {
                var user = Users.FirstOrDefault( x => x.IsActive && x.Password != null && x.Password == credential.Password
                    && string.Equals( x.DisplayName, credential.Identifier, StringComparison.OrdinalIgnoreCase ) );
                if( user == null )
                {
                    return null;
                }
                var token = Convert.ToHexString( RandomNumberGenerator.GetBytes( 16 ) );
                _sessions.Add( token );
                return new LantavoAuthentication
                {
                    User = WithoutPasswords( new[] { user } ).Single(),
                    Claims = user.Roles.SelectMany( x => x.Features ).Select( x => x.Key ).Distinct().ToList(),
                    SessionToken = token
                };
            }
        }

        public bool HasSession( string authorization )
        {
            lock( _lock )
            {
                return AuthenticationHeaderValue.TryParse( authorization, out var value ) && value.Scheme == "Bearer"
                    && value.Parameter != null && _sessions.Contains( value.Parameter );
            }
        }

        public List<LantavoFeature> GetFeatures() => Locked( () => Clone( Features ) );

        public List<LantavoRole> GetRoles() => Locked( () => Clone( Roles ) );

        public List<LantavoUser> GetUsers() => Locked( () => WithoutPasswords( Users ) );

        public List<LantavoAccountingFieldContainer> GetAccountingFields() => Locked( () =>
        {
            var fields = Clone( AccountingFields );
            fields.SelectMany( x => x.Items ).ToList().ForEach( x => x.Password = null );
            return fields;
        } );

        public List<string> GetDomainGroups() => Locked( () => Clone( DomainGroups ) );

        public LantavoSetting GetSetting() => Locked( () => Clone( Setting ) );

        public LantavoDomainInformation GetDomainInformation() => Locked( () => Clone( DomainInformation ) );

        /// <summary>
        /// The domain password is not sent back.
        /// </summary>
        public LantavoUserAccountingSetting GetUserAccountingSetting() => Locked( () =>
        {
            var setting = Clone( UserAccountingSetting );
            setting.DomainPassword = null;
            return setting;
        } );

        /// <summary>
        /// A user's roles are taken by Id.
        /// </summary>
        public List<(int, bool)> SaveUsers( List<LantavoUser> users ) => Locked( () => Save( Users, users, x => x.AllowRename, ( target, user ) =>
        {
            CopyKeepingPassword( target, user );
            ResolveRoles( target );
        } ) );

        public List<(int, bool)> SaveRoles( List<LantavoRole> roles ) => Locked( () => Save( Roles, roles, x => x.AllowRename, ( target, role ) =>
        {
            target.CopyContentFrom( role, LantavoFullPartialMode.Partial );
            ResolveFeatures( target );
        } ) );

        public List<(int, bool)> SaveAccountingItems( int tagId, List<LantavoAccountingItem> items ) => Locked( () =>
            Save( Field( tagId ).Items, items, x => true, ( target, item ) => CopyKeepingPassword( target, item ) ) );

        public List<(int, bool)> DeleteUsers( List<int> ids ) => Locked( () => Delete( Users, ids ) );

        /// <summary>
        /// Users lose the deleted roles.
        /// </summary>
        public List<(int, bool)> DeleteRoles( List<int> ids ) => Locked( () =>
        {
            var results = Delete( Roles, ids );
            Users.ForEach( ResolveRoles );
            return results;
        } );

        public List<(int, bool)> DeleteAccountingItems( int tagId, List<int> ids ) => Locked( () => Delete( Field( tagId ).Items, ids ) );

        /// <summary>
        /// Takes the values given (null keeps a value), the domain dictionaries marked valid, and
        /// the names and restrictions of the fields whose TagId is given.
        /// </summary>
        public bool UpdateUserAccountingSetting( LantavoUserAccountingSetting update ) => Locked( () =>
        {
            var setting = UserAccountingSetting;
            setting.EnforceSecuredPrint = update.EnforceSecuredPrint ?? setting.EnforceSecuredPrint;
            setting.ClearAccountingAfterSubmitPrint = update.ClearAccountingAfterSubmitPrint ?? setting.ClearAccountingAfterSubmitPrint;
            setting.ClearAccountingAfterSubmitCopy = update.ClearAccountingAfterSubmitCopy ?? setting.ClearAccountingAfterSubmitCopy;
            setting.ClearAccountingAfterSubmitScan = update.ClearAccountingAfterSubmitScan ?? setting.ClearAccountingAfterSubmitScan;
            setting.DomainServerPollingInterval = update.DomainServerPollingInterval ?? setting.DomainServerPollingInterval;
            setting.DomainServerName = update.DomainServerName ?? setting.DomainServerName;
            setting.DomainContainer = update.DomainContainer ?? setting.DomainContainer;
            setting.DomainUserName = update.DomainUserName ?? setting.DomainUserName;
            setting.DomainPassword = update.DomainPassword ?? setting.DomainPassword;
            setting.DomainAllowAuthenticateByCard = update.DomainAllowAuthenticateByCard ?? setting.DomainAllowAuthenticateByCard;
            setting.DomainSslUsage = update.DomainSslUsage ?? setting.DomainSslUsage;
            if( update.DomainAttributeToPropertyDictionaryIsValid )
            {
                setting.DomainAttributeToPropertyDictionary = update.DomainAttributeToPropertyDictionary;
            }
            if( update.DomainGroupToRoleDictionaryIsValid )
            {
                setting.DomainGroupToRoleDictionary = update.DomainGroupToRoleDictionary;
            }
            foreach( var field in AccountingFields )
            {
                field.DisplayName = update.FieldNames.GetValueOrDefault( field.TagId, field.DisplayName );
                field.Restriction = update.FieldRestriction.GetValueOrDefault( field.TagId, field.Restriction );
            }
            return true;
        } );

        public bool UpdateSetting( LantavoSetting setting ) => Locked( () =>
        {
            Setting.RoleToForceSubmitPaused = setting.RoleToForceSubmitPaused;
            return true;
        } );

        public bool UpdateCardReaderSetting( LantavoCardReaderSetting setting ) => Locked( () =>
        {
            Setting.CardReaderSetting = setting;
            return true;
        } );

        /// <summary>
        /// Joining needs a domain name and an account, and a device that is in no domain.
        /// </summary>
        public bool JoinDomain( string domainName, LantavoSecureUserSetting user ) => Locked( () =>
        {
            if( DomainInformation.IsInDomain == true || string.IsNullOrWhiteSpace( domainName ) || !IsAccount( user ) )
            {
                return false;
            }
            DomainInformation = new LantavoDomainInformation { IsInDomain = true, DomainName = domainName };
            return true;
        } );

        public bool LeaveDomain( LantavoSecureUserSetting user ) => Locked( () =>
        {
            if( DomainInformation.IsInDomain != true || !IsAccount( user ) )
            {
                return false;
            }
            DomainInformation = new LantavoDomainInformation { IsInDomain = false };
            return true;
        } );

        /// <summary>
        /// Throws CryptographicException if the data is no X.509 certificate (DER or PEM).
        /// </summary>
        public static bool InstallCertificate( byte[] certificate )
        {
            X509CertificateLoader.LoadCertificate( certificate ).Dispose();
            return true;
        }

        /// <summary>
        /// Opens the directory server's LDAP port (636 with SSL mandatory, else 389) within 3 s.
        /// </summary>
        public static async Task<bool> CheckDomainConnectionAsync( LantavoDomainSetting setting )
        {
            using var client = new TcpClient();
            using var timeout = new CancellationTokenSource( TimeSpan.FromSeconds( 3 ) );
            try
            {
                await client.ConnectAsync( setting.ServerName, setting.SslUsage == LantavoSslUsage.Mandatory ? 636 : 389, timeout.Token );
                return true;
            }
            catch( Exception ex ) when( ex is SocketException || ex is OperationCanceledException || ex is ArgumentException )
            {
                return false;
            }
        }

        private static bool IsAccount( LantavoSecureUserSetting user )
        {
            return !string.IsNullOrWhiteSpace( user?.UserName ) && !string.IsNullOrEmpty( user.Password );
        }

        /// <summary>
        /// An item is saved if its name is not empty and not taken, it is new (Id 0 or below; it
        /// gets the next Id) or known, and a known item that may not be renamed keeps its name.
        /// </summary>
        private static List<(int, bool)> Save<T>( IList<T> list, List<T> items, Func<T, bool> allowRename, Action<T, T> apply )
            where T : LantavoAccountingItemBase, new()
        {
            var results = new List<(int, bool)>();
            foreach( var item in items )
            {
                var known = list.FirstOrDefault( x => x.Id == item.Id );
                var saved = !string.IsNullOrWhiteSpace( item.DisplayName ) && ( item.Id <= 0 || known != null )
                    && !list.Any( x => x != known && string.Equals( x.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase ) )
                    && ( known == null || known.DisplayName == item.DisplayName || allowRename( known ) );
                if( saved )
                {
                    var target = known ?? new T { Id = list.Select( x => x.Id ).DefaultIfEmpty().Max() + 1 };
                    apply( target, item );
                    if( known == null )
                    {
                        list.Add( target );
                    }
                }
                results.Add( (item.Id, saved) );
            }
            return results;
        }

        /// <summary>
        /// Copies what an editor can change; a null password keeps the stored one.
        /// </summary>
        private static void CopyKeepingPassword<T>( T target, T item )
            where T : LantavoPasswordAccountingBase, ILantavoManipulateContent<T, LantavoFullPartialMode>
        {
            var password = item.Password ?? target.Password;
            target.CopyContentFrom( item, LantavoFullPartialMode.Partial );
            target.Password = password;
        }

        private static List<(int, bool)> Delete<T>( IList<T> list, List<int> ids )
            where T : LantavoAccountingItemBase
        {
            return ids.Select( id => (id, list.Remove( list.FirstOrDefault( x => x.Id == id ) )) ).ToList();
        }

        private void ResolveFeatures( LantavoRole role )
        {
            role.Features = new ObservableCollection<LantavoFeature>( Features.Where( x => role.Features.Any( f => f.Key == x.Key ) ) );
        }

        private void ResolveRoles( LantavoUser user )
        {
            user.Roles = new ObservableCollection<LantavoRole>( Roles.Where( x => user.Roles.Any( r => r.Id == x.Id ) ) );
        }

        private LantavoAccountingFieldContainer Field( int tagId )
        {
            return AccountingFields.Single( x => x.TagId == tagId );
        }

        private static List<T> WithoutPasswords<T>( IEnumerable<T> items ) where T : LantavoPasswordAccountingBase
        {
            var copies = Clone( items.ToList() );
            copies.ForEach( x => x.Password = null );
            return copies;
        }

        private T Locked<T>( Func<T> operation )
        {
            lock( _lock )
            {
                return operation();
            }
        }

        private static T Clone<T>( T value )
        {
            return JsonSerializer.Deserialize<T>( JsonSerializer.SerializeToUtf8Bytes( value, LantavoConnectionController.JsonOptions ), LantavoConnectionController.JsonOptions );
        }
    }
}
