using System;
using System.Net.Http;
using System.Threading.Tasks;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace LantavoClientComponentsPortable.Controllers
{
    /// <summary>
    /// The server's device setting and domain membership. Setting and its CardReaderSetting keep
    /// their instances: a reload copies the loaded values into them, so their PropertyChanged
    /// tells the subscribers. The synchronous calls block until the server answers.
    /// </summary>
    public class LantavoKacSettingController : LantavoModelBase, ILantavoSettingController
    {
        private readonly LantavoConnectionController _connection;
        private LantavoDomainInformation _domainInformation;

        /// <summary>
        /// The connection controller must be the one built by LantavoClientNinjectModule.
        /// </summary>
        public LantavoKacSettingController( ILantavoConnectionController connectionController )
        {
            _connection = (LantavoConnectionController)connectionController;
            _connection.AddSessionLoader( async () =>
            {
                await LoadSettingAsync();
                DomainInformation = await _connection.SendAsync<LantavoDomainInformation>( HttpMethod.Get, "api/domaininformation" );
            } );
        }

        public LantavoSetting Setting { get; } = new LantavoSetting();

        /// <summary>
        /// Null until a session has loaded it.
        /// </summary>
        public LantavoDomainInformation DomainInformation
        {
            get { return _domainInformation; }
            private set { SetField( ref _domainInformation, value ); }
        }

        public bool UpdateSetting( LantavoSetting setting )
        {
            return _connection.Send<bool>( HttpMethod.Put, "api/setting", setting );
        }

        /// <summary>
        /// Replaces the server's card reader setting (Full is the only merge mode), then reloads the
        /// setting.
        /// </summary>
        public async Task<bool> UpdateCardReaderSettingAsync( LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mode )
        {
            var result = await _connection.SendAsync<bool>( HttpMethod.Put, "api/setting/cardreader", setting );
            await LoadSettingAsync();
            return result;
        }

        public bool JoinDomainOrWorkgroup( string domainName, LantavoSecureUserSetting user )
        {
            return ChangeDomain( "api/domain/join?domainName=" + Uri.EscapeDataString( domainName ?? string.Empty ), user );
        }

        public bool UnjoinDomainOrWorkgroup( LantavoSecureUserSetting user )
        {
            return ChangeDomain( "api/domain/leave", user );
        }

        public bool ServiceDoReboot( bool force )
        {
            return _connection.Send<bool>( HttpMethod.Post, $"api/reboot?force={force}" );
        }

        /// <summary>
        /// After a change DomainInformation is reloaded before the answer returns.
        /// </summary>
        private bool ChangeDomain( string path, LantavoSecureUserSetting user )
        {
            var result = _connection.Send<bool>( HttpMethod.Post, path, user );
            if( result )
            {
                DomainInformation = _connection.Send<LantavoDomainInformation>( HttpMethod.Get, "api/domaininformation" );
            }
            return result;
        }

        private async Task LoadSettingAsync()
        {
            var loaded = await _connection.SendAsync<LantavoSetting>( HttpMethod.Get, "api/setting" );
            var from = loaded.CardReaderSetting;
            var to = Setting.CardReaderSetting;
            to.CardReaderName = from.CardReaderName;
            to.CardType = from.CardType;
            to.DetectedCardReader = from.DetectedCardReader;
            to.CardSector = from.CardSector;
            to.CardBlockStartIndex = from.CardBlockStartIndex;
            to.CardBlockEndIndex = from.CardBlockEndIndex;
            to.CardKeyA = from.CardKeyA;
            to.CardKeyB = from.CardKeyB;
            to.CardKeyMode = from.CardKeyMode;
            to.AvailableCardReaders.ClearAndAdd( from.AvailableCardReaders );
            Setting.RoleToForceSubmitPaused = loaded.RoleToForceSubmitPaused;
        }
    }
}
