using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification, the feature switch and the dirty
    /// issues (unsaved edits) that other view models ask for before work that would lose them.
    /// </summary>
    public abstract class LantavoControlViewModel : INotifyPropertyChanged, ILantavoFeaturePart
    {
        private bool _isFeatureEnabled;

        /// <summary>
        /// Answers LantavoCheckDirtyIssuesMessageObject until Cleanup: with dirty issues it asks
        /// the user whether to discard them; OK resets them and lets the work go on, Cancel sets
        /// HasDirtyIssues.
        /// </summary>
        protected LantavoControlViewModel()
        {
            WeakReferenceMessenger.Default.Register<LantavoControlViewModel, LantavoCheckDirtyIssuesMessageObject, string>( this, LantavoCheckDirtyIssuesMessageObject.Token, ( r, m ) =>
            {
                var issues = r.GetDirtyIssues();
                if( issues?.Count > 0 )
                {
                    if( LantavoXamlTools.ShowOkCancelMessageBox( "_DialogBox_UnsavedChanges_Title", "_DialogBox_DiscardUnsavedChanges_Message", Environment.NewLine, r.GetDirtyIssuesHeader(), string.Join( Environment.NewLine, issues ) ) )
                    {
                        r.ResetDirtyIssues();
                    }
                    else
                    {
                        m.HasDirtyIssues = true;
                    }
                }
            } );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by the feature manager.
        /// </summary>
        public bool IsFeatureEnabled
        {
            get { return _isFeatureEnabled; }
            set
            {
                if( _isFeatureEnabled != value )
                {
                    _isFeatureEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True: this view model asks the others for dirty issues before work that would lose
        /// their edits, and refuses that work while there are any.
        /// </summary>
        public bool CheckDirtyIssues { get; set; }

        public virtual void Cleanup()
        {
            WeakReferenceMessenger.Default.Unregister<LantavoCheckDirtyIssuesMessageObject, string>( this, LantavoCheckDirtyIssuesMessageObject.Token );
        }

        /// <summary>
        /// Lines describing the unsaved edits; null or empty when there are none.
        /// </summary>
        public virtual Collection<string> GetDirtyIssues()
        {
            return null;
        }

        /// <summary>
        /// Heading of this view model's dirty issues; null when it has none to report.
        /// </summary>
        public virtual string GetDirtyIssuesHeader()
        {
            return null;
        }

        /// <summary>
        /// Drops the unsaved edits.
        /// </summary>
        public virtual void ResetDirtyIssues()
        {
        }

        /// <summary>
        /// Sends LantavoCheckDirtyIssuesMessageObject to all view models; true when any has dirty
        /// issues.
        /// </summary>
        protected static bool SendCheckDirtyIssuesMessage()
        {
            return WeakReferenceMessenger.Default.Send( new LantavoCheckDirtyIssuesMessageObject(), LantavoCheckDirtyIssuesMessageObject.Token ).HasDirtyIssues;
        }

        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
