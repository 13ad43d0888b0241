using System.Collections.ObjectModel;
using System.ComponentModel;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Selects the active connection of the client setting and asks for adding or editing one.
    /// The connection controller follows the active connection setting by itself.
    /// </summary>
    public abstract class LantavoServerConnectionViewModelBase<TSetting> : LantavoControlViewModel
        where TSetting : LantavoWpfClientSettingBase
    {
        private RelayCommand _addConnectionCommand;
        private RelayCommand _editConnectionCommand;

        protected LantavoServerConnectionViewModelBase( ILantavoClientSettingController<TSetting> clientSettingController, ILantavoConnectionController connectionController )
        {
            ClientSettingController = clientSettingController;
            ClientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
        }

        public ObservableCollection<LantavoClientConnectionSetting> ConnectionSettings => ClientSettingController.ClientSetting.ConnectionSettings;

        /// <summary>
        /// Setting it activates that connection and stores the client setting; with
        /// CheckDirtyIssues set, nothing changes while a view model has dirty issues.
        /// </summary>
        public LantavoClientConnectionSetting ActiveConnectionSetting
        {
            get { return ClientSettingController.ClientSetting.ActiveConnectionSetting; }
            set
            {
                if( value == ActiveConnectionSetting )
                {
                    return;
                }
                if( CheckDirtyIssues && SendCheckDirtyIssuesMessage() )
                {
                    // Lets the view show the unchanged selection again.
                    OnPropertyChanged();
                    return;
                }
                ClientSettingController.ClientSetting.SetActiveConnectionSetting( value?.DisplayName );
                ClientSettingController.BackupClientSetting();
            }
        }

        /// <summary>
        /// Sends LantavoConnectionSettingMessageObject (Add, null).
        /// </summary>
        public RelayCommand AddConnectionCommand => _addConnectionCommand ??= new RelayCommand( () =>
            WeakReferenceMessenger.Default.Send( new LantavoConnectionSettingMessageObject( LantavoConnectionSettingMessageMode.Add, null ) ) );

        /// <summary>
        /// Sends LantavoConnectionSettingMessageObject (Edit, the active connection setting).
        /// </summary>
        public RelayCommand EditConnectionCommand => _editConnectionCommand ??= new RelayCommand( () =>
            WeakReferenceMessenger.Default.Send( new LantavoConnectionSettingMessageObject( LantavoConnectionSettingMessageMode.Edit, ActiveConnectionSetting ) ),
            () => ActiveConnectionSetting != null );

        protected ILantavoClientSettingController<TSetting> ClientSettingController { get; }

        public override void Cleanup()
        {
            ClientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
            base.Cleanup();
        }

        private void ClientSetting_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( LantavoWpfClientSettingBase.ActiveConnectionSetting ) )
            {
                OnPropertyChanged( nameof( ActiveConnectionSetting ) );
                _editConnectionCommand?.NotifyCanExecuteChanged();
            }
        }
    }
}
