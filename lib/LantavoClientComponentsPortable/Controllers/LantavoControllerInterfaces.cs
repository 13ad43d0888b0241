using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Loads the client setting and stores it again.
    /// </summary>
    public interface ILantavoClientSettingController<TSetting>
    {
        TSetting ClientSetting { get; }

        Task ConstructorFinalizationTask { get; }

        Task ConnectionFinalizationTask { get; }

        void BackupClientSetting();
    }

    /// <summary>
    /// The connection to the server of the active connection setting.
    /// </summary>
    public interface ILantavoConnectionController : INotifyPropertyChanged
    {
        Task ConstructorFinalizationTask { get; }

        /// <summary>
        /// Completes with the first successful log-on.
        /// </summary>
        Task ConnectionFinalizationTask { get; }

        bool IsLoggedOn { get; }

        /// <summary>
        /// A format key and its arguments describing the connection; null without an active
        /// connection.
        /// </summary>
        Tuple<string, object[]> ServerStatusTextTuple { get; }

        event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;
    }

    /// <summary>
    /// Authentication and the administration data of the server: users, roles, features,
    /// accounting fields, accounting and domain settings.
    /// </summary>
    public interface ILantavoUserAccountingController : INotifyPropertyChanged
    {
        bool IsAutomaticGuestUsageAllowedByClient { get; set; }
        bool IsAutomaticCurrentWindowsUserUsageAllowedByClient { get; set; }

        /// <summary>
        /// The authenticated user and its claims; null while nobody is authenticated.
        /// </summary>
        LantavoAuthentication Authentication { get; }

        Task ConstructorFinalizationTask { get; }

        /// <summary>
        /// Completes when the data of the first authenticated session is loaded.
        /// </summary>
        Task ConnectionFinalizationTask { get; }

        ObservableCollection<LantavoAccountingFieldContainer> AccountingFields { get; }
        ObservableCollection<LantavoFeature> AvailableFeatures { get; }
        ObservableCollection<LantavoRole> AvailableRoles { get; }
        ObservableCollection<LantavoUser> VisibleUsers { get; }

        bool? EnforceSecuredPrint { get; }
        bool? ClearAccountingAfterSubmitPrint { get; }
        bool? ClearAccountingAfterSubmitCopy { get; }
        bool? ClearAccountingAfterSubmitScan { get; }
        bool GuestUserIsActive { get; }

        int? DomainServerPollingInterval { get; }
        string DomainServerName { get; }
        string DomainContainer { get; }
        string DomainUserName { get; }
        string DomainPassword { get; }
        bool? DomainAllowAuthenticateByCard { get; }
        LantavoSslUsage? DomainSslUsage { get; }
        LantavoConnectionState DomainConnectionState { get; }
        IDictionary<string, string> DomainAttributeToPropertyDictionary { get; }
        IEnumerable<string> DomainGroups { get; }
        IDictionary<string, string> DomainGroupToRoleDictionary { get; }

        event EventHandler AvailableFeaturesUpdatedSuccessfully;
        event EventHandler AvailableRolesUpdatedSuccessfully;
        event EventHandler VisibleUsersUpdatedSuccessfully;
        event EventHandler DomainAttributeToPropertyDictionaryUpdated;
        event EventHandler DomainSettingsUpdated;
        event EventHandler DomainGroupsUpdated;
        event EventHandler DomainGroupToRoleDictionaryUpdated;

        /// <summary>
        /// Raised when the server refuses a call because no user is authenticated.
        /// </summary>
        event EventHandler UserAuthenticationRequired;

        Task<bool> TryAuthenticateUserAsync( LantavoCredential credential );
        Task<bool> UpdateSettingAsync( LantavoUserAccountingSetting setting );
        Task<bool> CheckDomainConnectionAsync( LantavoDomainSetting setting );
        Task InstallCertificateAsync( string fileName );
        Task<IEnumerable<(int, bool)>> SaveOrDeleteUsersAsync( IEnumerable<LantavoUser> save, IEnumerable<LantavoUser> delete );
        Task<IEnumerable<(int, bool)>> SaveOrDeleteRolesAsync( IEnumerable<LantavoRole> save, IEnumerable<LantavoRole> delete );
        Task<IEnumerable<(int, bool)>> SaveOrDeleteAccountingItemsAsync( IEnumerable<LantavoAccountingItem> save, IEnumerable<LantavoAccountingItem> delete, int tagId );
    }

    /// <summary>
    /// The device setting of the server (held-jobs role, card reader) and its domain membership.
    /// </summary>
    public interface ILantavoSettingController : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps its instance (and that of its CardReaderSetting); reloads change their values.
        /// </summary>
        LantavoSetting Setting { get; }

        LantavoDomainInformation DomainInformation { get; }

        bool UpdateSetting( LantavoSetting setting );
        Task<bool> UpdateCardReaderSettingAsync( LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mode );
        bool JoinDomainOrWorkgroup( string domainName, LantavoSecureUserSetting user );
        bool UnjoinDomainOrWorkgroup( LantavoSecureUserSetting user );
        bool ServiceDoReboot( bool force );
    }

    /// <summary>
    /// Marks the controller that changes the session salt.
    /// </summary>
    public interface ILantavoChangingSessionSalt
    {
    }

    /// <summary>
    /// Wakes devices over the network.
    /// </summary>
    public interface ILantavoWakeOnLANManager
    {
    }

    /// <summary>
    /// Controls the power state of devices.
    /// </summary>
    public interface ILantavoPowerManagementController
    {
    }
}
