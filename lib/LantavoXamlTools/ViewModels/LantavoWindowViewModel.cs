using System;

using CommunityToolkit.Mvvm.Input;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the view models of windows. The view closes its window on CloseRequested.
    /// </summary>
    public abstract class LantavoWindowViewModel : LantavoControlViewModel
    {
        private static readonly LantavoPreferences SharedPreferences = new LantavoPreferences();

        private RelayCommand _closeCommand;

        protected LantavoWindowViewModel( bool topMost )
        {
            TopMost = topMost;
        }

        /// <summary>
        /// Asks the view to close the window.
        /// </summary>
        public event EventHandler CloseRequested;

        public bool TopMost { get; }

        /// <summary>
        /// The user's preferences; one instance shared by all windows.
        /// </summary>
        public LantavoPreferences Preferences => SharedPreferences;

        /// <summary>
        /// Runs RequestClose, e.g. for a Cancel button.
        /// </summary>
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand( RequestClose );

        /// <summary>
        /// Asks the view to close the window; with CheckDirtyIssues set, not while a view model has
        /// dirty issues.
        /// </summary>
        public void RequestClose()
        {
            if( !CheckDirtyIssues || !SendCheckDirtyIssuesMessage() )
            {
                RequestCloseWithoutWork();
            }
        }

        /// <summary>
        /// Asks the view to close the window at once, without any check.
        /// </summary>
        public void RequestCloseWithoutWork()
        {
            CloseRequested?.Invoke( this, EventArgs.Empty );
        }
    }
}
