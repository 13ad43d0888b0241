using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The client projects that store a client setting.
    /// </summary>
    public enum LantavoClientTypes
    {
        Ts4
    }

    /// <summary>
    /// How a client reaches its server.
    /// </summary>
    public enum LantavoClientConnectionType
    {
        Local
    }

    /// <summary>
    /// Selects the accounting storage a client module works with.
    /// </summary>
    public enum LantavoAccountingStorageKey
    {
        Default
    }

    /// <summary>
    /// Identifier and password a user authenticates with.
    /// </summary>
    public class LantavoCredential
    {
        public string Identifier { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Raised when the client has logged on to the server of the active connection.
    /// </summary>
    public class LantavoLogOnSuccessfulEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A server the client can connect to: its name in the list and its host:port.
    /// </summary>
    [DataContract]
    public class LantavoClientConnectionSetting
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string ServerHost { get; set; }

        [DataMember]
        public LantavoClientConnectionType ClientConnectionType { get; set; }

        /// <summary>
        /// True reaches the server over https.
        /// </summary>
        [DataMember]
        public bool UseSecuredConnection { get; set; }

        [DataMember]
        public bool UseClientCredentialTypeWindows { get; set; }
    }

    /// <summary>
    /// What a client project tells about its setting: where the file is stored and how a new
    /// connection setting is preset. The client type, the flag and the extra data describe the
    /// project; the controllers here need only the storage place and the preset.
    /// </summary>
    public class LantavoClientSettingStaticData
    {
        public LantavoClientSettingStaticData( LantavoClientTypes clientType, Environment.SpecialFolder folder, string folderName, string fileName,
            bool flag, object data, Action<LantavoClientConnectionSetting> initializeConnectionSetting )
        {
            Folder = folder;
            FolderName = folderName;
            FileName = fileName;
            InitializeConnectionSetting = initializeConnectionSetting;
        }

        public Environment.SpecialFolder Folder { get; }

        public string FolderName { get; }

        public string FileName { get; }

        public Action<LantavoClientConnectionSetting> InitializeConnectionSetting { get; }
    }

    /// <summary>
    /// The stored setting of a client: its culture, its connection settings and the active one.
    /// Data-contract deserialization skips constructors, so nothing here relies on one.
    /// </summary>
    [DataContract]
    public abstract class LantavoWpfClientSettingBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Where the standalone server listens (see the server stand-in's README command).
        /// </summary>
        public const string LocalOfflineServerHost = "127.0.0.1:5080";

        private string _cultureName;
        private ObservableCollection<LantavoClientConnectionSetting> _connectionSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string CultureName
        {
            get => _cultureName;
            set
            {
                if( value == _cultureName )
                    return;
                _cultureName = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<LantavoClientConnectionSetting> ConnectionSettings
        {
            get => _connectionSettings ??= new ObservableCollection<LantavoClientConnectionSetting>();
            private set => _connectionSettings = value;
        }

        [DataMember]
        private string ActiveConnectionName { get; set; }

        /// <summary>
        /// The element of ConnectionSettings that is in use, or null.
        /// </summary>
        public LantavoClientConnectionSetting ActiveConnectionSetting
        {
            get { return ActiveConnectionName == null ? null : ConnectionSettings.FirstOrDefault( x => x.DisplayName == ActiveConnectionName ); }
        }

        public abstract LantavoClientSettingStaticData GetExternalInitializationData();

        /// <summary>
        /// Makes the connection setting with that name the active one; null deactivates. An unknown
        /// name changes nothing.
        /// </summary>
        public void SetActiveConnectionSetting( string displayName )
        {
            if( displayName == ActiveConnectionName || displayName != null && ConnectionSettings.All( x => x.DisplayName != displayName ) )
                return;
            ActiveConnectionName = displayName;
            OnPropertyChanged( nameof( ActiveConnectionSetting ) );
        }

        /// <summary>
        /// Keeps the entry of the local standalone server in step with it: null (no standalone
        /// server runs) removes the entry, false makes sure it exists, true also activates it.
        /// </summary>
        public void PrepareLocalOfflineConnection( string displayName, bool? state )
        {
            var entry = ConnectionSettings.FirstOrDefault( x => x.DisplayName == displayName );
            if( state == null )
            {
                if( entry != null )
                {
                    ConnectionSettings.Remove( entry );
                    if( ActiveConnectionName == displayName )
                        SetActiveConnectionSetting( null );
                }
                return;
            }
            if( entry == null )
            {
                entry = new LantavoClientConnectionSetting { DisplayName = displayName, ServerHost = LocalOfflineServerHost };
                GetExternalInitializationData().InitializeConnectionSetting?.Invoke( entry );
                ConnectionSettings.Add( entry );
            }
            if( state == true )
                SetActiveConnectionSetting( displayName );
        }

        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
