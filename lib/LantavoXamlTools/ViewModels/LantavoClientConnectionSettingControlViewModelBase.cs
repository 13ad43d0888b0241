using System;
using System.Linq;

using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Edits the name and server host of a new or an existing connection setting and saves it into
    /// the client setting.
    /// </summary>
    public abstract class LantavoClientConnectionSettingControlViewModelBase<TSetting> : LantavoControlViewModel
        where TSetting : LantavoWpfClientSettingBase
    {
        private readonly ILantavoClientSettingController<TSetting> _clientSettingController;
        private LantavoClientConnectionSetting _originalConnectionSetting;
        private string _displayName;
        private string _serverHost;

        protected LantavoClientConnectionSettingControlViewModelBase( ILantavoClientSettingController<TSetting> clientSettingController )
        {
            _clientSettingController = clientSettingController;
            SaveCommand = new RelayCommand( Save, () => CanSave );
        }

        /// <summary>
        /// Raised after a save, e.g. for the view to close its window.
        /// </summary>
        public event EventHandler Saved;

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if( _displayName != value )
                {
                    _displayName = value;
                    OnPropertyChanged();
                    OnCanSaveChanged();
                }
            }
        }

        /// <summary>
        /// host:port of the server.
        /// </summary>
        public string ServerHost
        {
            get { return _serverHost; }
            set
            {
                if( _serverHost != value )
                {
                    _serverHost = value;
                    OnPropertyChanged();
                    OnCanSaveChanged();
                }
            }
        }

        /// <summary>
        /// True when name and host are given and no other connection setting has the name.
        /// </summary>
        public bool CanSave => !string.IsNullOrWhiteSpace( DisplayName ) && !string.IsNullOrWhiteSpace( ServerHost )
            && _clientSettingController.ClientSetting.ConnectionSettings.All( x => x == _originalConnectionSetting || x.DisplayName != DisplayName );

        public RelayCommand SaveCommand { get; }

        /// <summary>
        /// Starts editing that setting; null starts a new one.
        /// </summary>
        public void SetOriginalConnectionSetting( LantavoClientConnectionSetting setting )
        {
            _originalConnectionSetting = setting;
            DisplayName = setting?.DisplayName;
            ServerHost = setting?.ServerHost;
            OnCanSaveChanged();
        }

        /// <summary>
        /// Adds the new setting or updates the original (keeping it active, reconnected, if it
        /// was), then stores the client setting.
        /// </summary>
        private void Save()
        {
            var clientSetting = _clientSettingController.ClientSetting;
            var setting = _originalConnectionSetting;
            if( setting == null )
            {
                setting = new LantavoClientConnectionSetting { DisplayName = DisplayName, ServerHost = ServerHost };
                clientSetting.GetExternalInitializationData().InitializeConnectionSetting?.Invoke( setting );
                clientSetting.ConnectionSettings.Add( setting );
            }
            else
            {
                var wasActive = clientSetting.ActiveConnectionSetting == setting;
                if( wasActive )
                {
                    clientSetting.SetActiveConnectionSetting( null );
                }
                setting.DisplayName = DisplayName;
                setting.ServerHost = ServerHost;
                if( wasActive )
                {
                    clientSetting.SetActiveConnectionSetting( DisplayName );
                }
            }
            _originalConnectionSetting = setting;
            _clientSettingController.BackupClientSetting();
            Saved?.Invoke( this, EventArgs.Empty );
        }

        private void OnCanSaveChanged()
        {
            OnPropertyChanged( nameof( CanSave ) );
            SaveCommand.NotifyCanExecuteChanged();
        }
    }
}
