using System;
using System.ComponentModel;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Logs a user on with user name and password through the user accounting controller.
    /// </summary>
    public class LantavoLogOnViewModel : LantavoControlViewModel
    {
        private readonly ILantavoUserAccountingController _userAccountingController;
        private string _userName;
        private string _password;
        private bool _logOnFailed;

        public LantavoLogOnViewModel( ILantavoUserAccountingController userAccountingController )
        {
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException( nameof( userAccountingController ) );
            _userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;
            _userAccountingController.UserAuthenticationRequired += UserAccountingController_UserAuthenticationRequired;
            LogOnCommand = new AsyncRelayCommand( LogOnAsync, () => !string.IsNullOrWhiteSpace( UserName ) );
        }

        /// <summary>
        /// Raised after a successful log-on.
        /// </summary>
        public event EventHandler LogOnSucceeded;

        public string UserName
        {
            get { return _userName; }
            set
            {
                if( _userName != value )
                {
                    _userName = value;
                    OnPropertyChanged();
                    LogOnCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Cleared after a successful log-on.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if( _password != value )
                {
                    _password = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True after a log-on the server refused, until the next try.
        /// </summary>
        public bool LogOnFailed
        {
            get { return _logOnFailed; }
            private set
            {
                if( _logOnFailed != value )
                {
                    _logOnFailed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True while a user is authenticated.
        /// </summary>
        public bool IsLoggedOn => _userAccountingController.Authentication != null;

        /// <summary>
        /// Whether the log-on of the current Windows user is wanted; the log-on control offers name
        /// and password only, so nothing reads it.
        /// </summary>
        public bool WindowsIdentityMode { get; set; }

        /// <summary>
        /// True: a log-on is refused while a view model has dirty issues (unsaved edits that the
        /// new session's data would replace).
        /// </summary>
        public bool DoSendCheckDirtyIssuesMessage
        {
            get { return CheckDirtyIssues; }
            set { CheckDirtyIssues = value; }
        }

        public AsyncRelayCommand LogOnCommand { get; }

        public override void Cleanup()
        {
            _userAccountingController.PropertyChanged -= UserAccountingController_PropertyChanged;
            _userAccountingController.UserAuthenticationRequired -= UserAccountingController_UserAuthenticationRequired;
            base.Cleanup();
        }

        private async Task LogOnAsync()
        {
            if( CheckDirtyIssues && SendCheckDirtyIssuesMessage() )
            {
                return;
            }
            LogOnFailed = false;
            try
            {
                if( await _userAccountingController.TryAuthenticateUserAsync( new LantavoCredential { Identifier = UserName, Password = Password } ) )
                {
                    Password = null;
                    LogOnSucceeded?.Invoke( this, EventArgs.Empty );
                    return;
                }
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
            LogOnFailed = true;
        }

        /// <summary>
        /// The server refused the session of the logged-on user (e.g. it restarted): the log-on
        /// window is asked for.
        /// </summary>
        private void UserAccountingController_UserAuthenticationRequired( object sender, EventArgs e )
        {
            if( IsLoggedOn )
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync( () => WeakReferenceMessenger.Default.Send( new LantavoAuthenticationMessageObject() ) );
            }
        }

        private void UserAccountingController_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( ILantavoUserAccountingController.Authentication ) )
            {
                OnPropertyChanged( nameof( IsLoggedOn ) );
            }
        }
    }
}
