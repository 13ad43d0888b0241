using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.LantavoServiceInterface;
using De.Lantavo.Common.Model;

namespace LantavoClientComponentsPortable.Controllers
{
    /// <summary>
    /// Authenticates users and keeps the server's administration data: features, roles, users,
    /// accounting fields with their items, accounting and domain settings and directory groups.
    /// Lists keep their instances; a reload updates them by Id and then raises the matching
    /// ...Updated event, after the data has changed. Every save answers one (id as sent, saved)
    /// pair per item and reloads the list.
    /// </summary>
    public class LantavoUserAccountingController : LantavoModelBase, ILantavoUserAccountingController, ILantavoAuthenticationProvider, ILantavoChangingSessionSalt
    {
        private readonly LantavoConnectionController _connection;
        private readonly TaskCompletionSource<bool> _connectionFinalization = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
        private LantavoAuthentication _authentication;
        private LantavoUserAccountingSetting _setting = new LantavoUserAccountingSetting();
        private LantavoConnectionState _domainConnectionState;

        /// <summary>
        /// The connection controller must be the one built by LantavoClientNinjectModule.
        /// </summary>
        public LantavoUserAccountingController( ILantavoConnectionController connectionController )
        {
            _connection = (LantavoConnectionController)connectionController;
            _connection.AddSessionLoader( LoadAsync );
            _connection.UserAuthenticationRequired += ( sender, e ) => UserAuthenticationRequired?.Invoke( this, EventArgs.Empty );
            _connection.PropertyChanged += ( sender, e ) =>
            {
                if( e.PropertyName == nameof( ILantavoConnectionController.IsLoggedOn ) && !_connection.IsLoggedOn )
                {
                    Authentication = null;
                }
            };
        }

        public event EventHandler AvailableFeaturesUpdatedSuccessfully;
        public event EventHandler AvailableRolesUpdatedSuccessfully;
        public event EventHandler VisibleUsersUpdatedSuccessfully;
        public event EventHandler DomainAttributeToPropertyDictionaryUpdated;
        public event EventHandler DomainSettingsUpdated;
        public event EventHandler DomainGroupsUpdated;
        public event EventHandler DomainGroupToRoleDictionaryUpdated;
        public event EventHandler UserAuthenticationRequired;

        /// <summary>
        /// This client never signs on by itself; the flags only keep what the client sets.
        /// </summary>
        public bool IsAutomaticGuestUsageAllowedByClient { get; set; }
        public bool IsAutomaticCurrentWindowsUserUsageAllowedByClient { get; set; }

        public LantavoAuthentication Authentication
        {
            get { return _authentication; }
            private set { SetField( ref _authentication, value ); }
        }

        /// <summary>
        /// Sid of the server's built-in guest account.
        /// </summary>
        public string UserSidGuest => "S-1-5-21-0-0-0-501";

        public Task ConstructorFinalizationTask => Task.CompletedTask;

        public Task ConnectionFinalizationTask => _connectionFinalization.Task;

        public ObservableCollection<LantavoAccountingFieldContainer> AccountingFields { get; } = new ObservableCollection<LantavoAccountingFieldContainer>();
        public ObservableCollection<LantavoFeature> AvailableFeatures { get; } = new ObservableCollection<LantavoFeature>();
        public ObservableCollection<LantavoRole> AvailableRoles { get; } = new ObservableCollection<LantavoRole>();
        public ObservableCollection<LantavoUser> VisibleUsers { get; } = new ObservableCollection<LantavoUser>();
        public IEnumerable<string> DomainGroups { get; private set; } = Array.Empty<string>();

        public bool? EnforceSecuredPrint => _setting.EnforceSecuredPrint;
        public bool? ClearAccountingAfterSubmitPrint => _setting.ClearAccountingAfterSubmitPrint;
        public bool? ClearAccountingAfterSubmitCopy => _setting.ClearAccountingAfterSubmitCopy;
        public bool? ClearAccountingAfterSubmitScan => _setting.ClearAccountingAfterSubmitScan;
        public bool GuestUserIsActive => VisibleUsers.Any( x => x.Sid == UserSidGuest && x.IsActive );

        public int? DomainServerPollingInterval => _setting.DomainServerPollingInterval;
        public string DomainServerName => _setting.DomainServerName;
        public string DomainContainer => _setting.DomainContainer;
        public string DomainUserName => _setting.DomainUserName;

        /// <summary>
        /// The server never sends the stored password back, so this is null.
        /// </summary>
        public string DomainPassword => _setting.DomainPassword;
        public bool? DomainAllowAuthenticateByCard => _setting.DomainAllowAuthenticateByCard;
        public LantavoSslUsage? DomainSslUsage => _setting.DomainSslUsage;
        public IDictionary<string, string> DomainAttributeToPropertyDictionary => _setting.DomainAttributeToPropertyDictionary;
        public IDictionary<string, string> DomainGroupToRoleDictionary => _setting.DomainGroupToRoleDictionary;

        /// <summary>
        /// Result of the last domain connection check.
        /// </summary>
        public LantavoConnectionState DomainConnectionState
        {
            get { return _domainConnectionState; }
            private set { SetField( ref _domainConnectionState, value ); }
        }

        /// <summary>
        /// On success the session starts: all controllers load their data, then Authentication is
        /// set. A wrong identifier or password, or no server, answers false.
        /// </summary>
        public async Task<bool> TryAuthenticateUserAsync( LantavoCredential credential )
        {
            LantavoAuthentication authentication;
            try
            {
                authentication = await _connection.SendAsync<LantavoAuthentication>( HttpMethod.Post, "api/authenticate", credential );
            }
            catch( HttpRequestException ex )
            {
                LantavoTracer.TraceWarning( "Authentication of '{0}' failed: {1}", credential.Identifier, ex.Message );
                return false;
            }
            await _connection.StartSessionAsync( authentication.SessionToken );
            _connectionFinalization.TrySetResult( true );
            Authentication = authentication;
            return true;
        }

        /// <summary>
        /// Sends the changes (null values and invalid dictionaries are left as they are), then
        /// reloads the settings and the accounting fields.
        /// </summary>
        public async Task<bool> UpdateSettingAsync( LantavoUserAccountingSetting setting )
        {
            var result = await _connection.SendAsync<bool>( HttpMethod.Put, "api/useraccountingsetting", setting );
            await LoadSettingAsync();
            await LoadAccountingFieldsAsync();
            return result;
        }

        /// <summary>
        /// Lets the server open the directory server's LDAP port.
        /// </summary>
        public async Task<bool> CheckDomainConnectionAsync( LantavoDomainSetting setting )
        {
            DomainConnectionState = LantavoConnectionState.Connecting;
            var result = await _connection.SendAsync<bool>( HttpMethod.Post, "api/domainconnection", setting );
            DomainConnectionState = result ? LantavoConnectionState.Connected : LantavoConnectionState.Failed;
            return result;
        }

        /// <summary>
        /// Sends the certificate file to the server; throws if the server can't read it.
        /// </summary>
        public async Task InstallCertificateAsync( string fileName )
        {
            await _connection.SendAsync<bool>( HttpMethod.Post, "api/certificate", await File.ReadAllBytesAsync( fileName ) );
        }

        public Task<IEnumerable<(int, bool)>> SaveOrDeleteUsersAsync( IEnumerable<LantavoUser> save, IEnumerable<LantavoUser> delete )
        {
            return SaveOrDeleteAsync( save, delete, VisibleUsers, "api/users", LoadUsersAsync );
        }

        /// <summary>
        /// Reloads the users too, since they carry their roles.
        /// </summary>
        public Task<IEnumerable<(int, bool)>> SaveOrDeleteRolesAsync( IEnumerable<LantavoRole> save, IEnumerable<LantavoRole> delete )
        {
            return SaveOrDeleteAsync( save, delete, AvailableRoles, "api/roles", async () =>
            {
                await LoadRolesAsync();
                await LoadUsersAsync();
            } );
        }

        public Task<IEnumerable<(int, bool)>> SaveOrDeleteAccountingItemsAsync( IEnumerable<LantavoAccountingItem> save, IEnumerable<LantavoAccountingItem> delete, int tagId )
        {
            return SaveOrDeleteAsync( save, delete, AccountingFields.FirstOrDefault( x => x.TagId == tagId )?.Items, $"api/accountingfields/{tagId}/items", LoadAccountingFieldsAsync );
        }

        /// <summary>
        /// Deletes first (an item that is also saved is kept), then saves. An item with an Id of 0
        /// or below updates the listed item of its name (in any case), as a copy with that Id, else
        /// it is new. Answers the pairs of the deleted items, then those of the saved ones.
        /// </summary>
        private async Task<IEnumerable<(int, bool)>> SaveOrDeleteAsync<T>( IEnumerable<T> save, IEnumerable<T> delete, IEnumerable<T> listed, string path, Func<Task> reload )
            where T : LantavoAccountingItemBase, ILantavoManipulateContent<T, LantavoFullPartialMode>, new()
        {
            var toSave = save?.Select( x => x.Id > 0 || listed?.FirstOrDefault( l => string.Equals( l.DisplayName, x.DisplayName, StringComparison.OrdinalIgnoreCase ) ) is not T known ? x : WithId( x, known.Id ) ).ToList() ?? new List<T>();
            var toDelete = delete?.Select( x => x.Id ).Where( id => toSave.All( x => x.Id != id ) ).ToList() ?? new List<int>();
            var results = new List<(int, bool)>();
            if( toDelete.Count > 0 )
            {
                results.AddRange( await _connection.SendAsync<List<(int, bool)>>( HttpMethod.Post, path + "/delete", toDelete ) );
            }
            if( toSave.Count > 0 )
            {
                results.AddRange( await _connection.SendAsync<List<(int, bool)>>( HttpMethod.Post, path, toSave ) );
            }
            await reload();
            return results;
        }

        private static T WithId<T>( T item, int id )
            where T : LantavoAccountingItemBase, ILantavoManipulateContent<T, LantavoFullPartialMode>, new()
        {
            var copy = new T();
            copy.CopyContentFrom( item, LantavoFullPartialMode.Full );
            copy.Id = id;
            return copy;
        }

        private async Task LoadAsync()
        {
            AvailableFeatures.ClearAndAdd( await _connection.SendAsync<List<LantavoFeature>>( HttpMethod.Get, "api/features" ) );
            AvailableFeaturesUpdatedSuccessfully?.Invoke( this, EventArgs.Empty );
            await LoadRolesAsync();
            await LoadUsersAsync();
            await LoadAccountingFieldsAsync();
            await LoadSettingAsync();
            DomainGroups = await _connection.SendAsync<List<string>>( HttpMethod.Get, "api/domaingroups" );
            DomainGroupsUpdated?.Invoke( this, EventArgs.Empty );
        }

        private async Task LoadRolesAsync()
        {
            await LoadListAsync( AvailableRoles, "api/roles" );
            AvailableRolesUpdatedSuccessfully?.Invoke( this, EventArgs.Empty );
        }

        private async Task LoadUsersAsync()
        {
            await LoadListAsync( VisibleUsers, "api/users" );
            VisibleUsersUpdatedSuccessfully?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Known items (same Id) keep their instance and take the loaded content.
        /// </summary>
        private async Task LoadListAsync<T>( ObservableCollection<T> list, string path )
            where T : LantavoAccountingItemBase, ILantavoManipulateContent<T, LantavoFullPartialMode>
        {
            var loaded = await _connection.SendAsync<List<T>>( HttpMethod.Get, path );
            list.UpdateFrom( loaded, new LantavoTransformationComparer<T, int>( x => x.Id ), ( to, from ) => to.CopyContentFrom( from, LantavoFullPartialMode.Full ) );
        }

        /// <summary>
        /// Fields keep their instance; a new field is added once its items are in.
        /// </summary>
        private async Task LoadAccountingFieldsAsync()
        {
            foreach( var loaded in await _connection.SendAsync<List<LantavoAccountingFieldContainer>>( HttpMethod.Get, "api/accountingfields" ) )
            {
                var field = AccountingFields.FirstOrDefault( x => x.TagId == loaded.TagId ) ?? new LantavoAccountingFieldContainer { TagId = loaded.TagId };
                field.DisplayName = loaded.DisplayName;
                field.LocalizationKey = loaded.LocalizationKey;
                field.Restriction = loaded.Restriction;
                field.UpdateItems( loaded.Items );
                if( !AccountingFields.Contains( field ) )
                {
                    AccountingFields.Add( field );
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for all properties, then the domain events.
        /// </summary>
        private async Task LoadSettingAsync()
        {
            _setting = await _connection.SendAsync<LantavoUserAccountingSetting>( HttpMethod.Get, "api/useraccountingsetting" );
            OnPropertyChanged( string.Empty );
            DomainSettingsUpdated?.Invoke( this, EventArgs.Empty );
            DomainAttributeToPropertyDictionaryUpdated?.Invoke( this, EventArgs.Empty );
            DomainGroupToRoleDictionaryUpdated?.Invoke( this, EventArgs.Empty );
        }
    }
}
