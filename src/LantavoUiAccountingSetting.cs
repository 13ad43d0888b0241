/*
 * UI form of the accounting settings: four nullable flags, a paused-submit role and an observable
 * list of field containers. It supports content copy and comparison, so it serves as both original
 * and working copy in its editor entry. The list handler subscribes to added containers and
 * unsubscribes removed ones. Every list or container change is re-raised as a PropertyChanged for
 * "AccountingFieldContainers", so the editor entry's Item handler sees nested edits. The editor
 * entry reports per-container faults keyed by specifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using LantavoNewToolsPortable = De.Lantavo.Common.LantavoNewToolsPortable;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiAccountingSetting : LantavoOriginalRelatedBase<LantavoUiAccountingSetting>
    {
        private bool? _enforceSecuredPrint;
        private bool? _clearAccountingAfterSubmitPrint;
        private bool? _clearAccountingAfterSubmitCopy;
        private bool? _clearAccountingAfterSubmitScan;
        private LantavoRole _selectedSubmitPausedRole;

        public bool? EnforceSecuredPrint
        {
            get { return _enforceSecuredPrint; }
            set
            {
                if( _enforceSecuredPrint != value )
                {
                    _enforceSecuredPrint = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool? ClearAccountingAfterSubmitPrint
        {
            get { return _clearAccountingAfterSubmitPrint; }
            set
            {
                if( _clearAccountingAfterSubmitPrint != value )
                {
                    _clearAccountingAfterSubmitPrint = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool? ClearAccountingAfterSubmitCopy
        {
            get { return _clearAccountingAfterSubmitCopy; }
            set
            {
                if( _clearAccountingAfterSubmitCopy != value )
                {
                    _clearAccountingAfterSubmitCopy = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool? ClearAccountingAfterSubmitScan
        {
            get { return _clearAccountingAfterSubmitScan; }
            set
            {
                if( _clearAccountingAfterSubmitScan != value )
                {
                    _clearAccountingAfterSubmitScan = value;
                    OnPropertyChanged();
                }
            }
        }

        public LantavoRole SelectedSubmitPausedRole
        {
            get { return _selectedSubmitPausedRole; }
            set
            {
                if( _selectedSubmitPausedRole != value )
                {
                    _selectedSubmitPausedRole = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The same collection instance is kept for the object's whole life. CopyContentFrom syncs
        /// its contents in place, so the subscription set up in the constructor stays valid.
        /// </summary>
        public ObservableCollection<LantavoUiAccountingFieldContainer> AccountingFieldContainers { get; }
        public LantavoUiAccountingSetting()
        {
            AccountingFieldContainers = new ObservableCollection<LantavoUiAccountingFieldContainer>();
            AccountingFieldContainers.CollectionChanged += AccountingFieldContainers_CollectionChanged;
        }

        #region Implementation of ILantavoManipulateContent<TModel>

        /// <summary>
        /// The mode is ignored. Each setter notifies only on a real change, so copying identical
        /// content raises no flag events.
        /// </summary>
        public override void CopyContentFrom( LantavoUiAccountingSetting other, LantavoFullPartialMode mode )
        {
            if( other != null )
            {
                EnforceSecuredPrint = other.EnforceSecuredPrint;
                ClearAccountingAfterSubmitPrint = other.ClearAccountingAfterSubmitPrint;
                ClearAccountingAfterSubmitCopy = other.ClearAccountingAfterSubmitCopy;
                ClearAccountingAfterSubmitScan = other.ClearAccountingAfterSubmitScan;
				var containerCount = other.AccountingFieldContainers.Count;
                // Trims the list from the end down to the other list's count, so the remaining
                // positions keep their specifiers; a removed container stops listening to its source.
                for( var index = AccountingFieldContainers.Count - 1; index >= containerCount; index-- )
                {
                    AccountingFieldContainers[index].InstallAccountingFieldContainer( null );
                    AccountingFieldContainers.RemoveAt( index );
                }
                // Containers added here get specifier index + 1. For example, with 3 local
                // containers and 5 in other, specifiers 4 and 5 are added, and then all five are
                // copied by position.
                for( var index = AccountingFieldContainers.Count; index < containerCount; index++ )
                    AccountingFieldContainers.Add( new LantavoUiAccountingFieldContainer( index + 1 ) );
                // Each positional copy also shares the source container of the matching entry in
                // other.
                for( var index = 0; index < containerCount; index++ )
                    AccountingFieldContainers[index].CopyContentFrom( other.AccountingFieldContainers[index] );
                SelectedSubmitPausedRole = other.SelectedSubmitPausedRole;
            }
        }

        public override bool ContentEquals( LantavoUiAccountingSetting other, LantavoFullPartialMode mode )
        {
            // The four flags and the role are compared directly. The container lists go to the
            // ContentEquals extension with TagIdComparer and the four-value container comparison.
            return
                other != null &&
                EnforceSecuredPrint == other.EnforceSecuredPrint &&
                ClearAccountingAfterSubmitPrint == other.ClearAccountingAfterSubmitPrint &&
                ClearAccountingAfterSubmitCopy == other.ClearAccountingAfterSubmitCopy &&
                ClearAccountingAfterSubmitScan == other.ClearAccountingAfterSubmitScan &&
				AccountingFieldContainers.ContentEquals( other.AccountingFieldContainers, LantavoUiAccountingFieldContainer.TagIdComparer, ( first, second ) => first.ContentEquals( second ) ) &&
                SelectedSubmitPausedRole == other.SelectedSubmitPausedRole;
        }

        #endregion

        /// <summary>
        /// Raises a change for a property whose reference did not change, so that listeners read
        /// the collection again.
        /// </summary>
        private void FakeAccountingFieldContainersPropertyChanged()
        {
            OnPropertyChanged( "AccountingFieldContainers" );
        }

        /// <summary>
        /// Subscriptions follow the items in the event arguments, and a Replace delivers both the
        /// removed and the added items.
        /// </summary>
        private void AccountingFieldContainers_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            try
            {
                if( e.OldItems != null )
                    foreach( LantavoUiAccountingFieldContainer item in e.OldItems )
                        item.PropertyChanged -= AccountingFieldContainer_PropertyChanged;
                if( e.NewItems != null )
                    foreach( LantavoUiAccountingFieldContainer item in e.NewItems )
                        item.PropertyChanged += AccountingFieldContainer_PropertyChanged;
                FakeAccountingFieldContainersPropertyChanged();
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
        }

        /// <summary>
        /// A change to any property of any contained container is re-raised as a change of the
        /// collection property.
        /// </summary>
        private void AccountingFieldContainer_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            try
            {
                FakeAccountingFieldContainersPropertyChanged();
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
        }
    }

    /// <summary>
    /// Editor entry whose original and working copy are both LantavoUiAccountingSetting, so Reset
    /// and edit detection go through that class's copy and comparison.
    /// </summary>
    public class LantavoUiAccountingSettingEditorEntry
        : LantavoEditorEntryBase<LantavoUiAccountingSetting, LantavoUiAccountingSetting>
    {
        public LantavoUiAccountingSettingEditorEntry( LantavoUiAccountingSetting original, Action<LantavoUiAccountingSetting> resetAction )
            : base( original, resetAction )
        {
        }

        /// <summary>
        /// Fault names carry the container's specifier. For example, specifier 2 with a blank name
        /// yields "DisplayName2", and a None restriction yields "Restriction2".
        /// </summary>
        public override IList<string> InvalidItemProperties()
        {
            var baseResult = base.InvalidItemProperties();
            foreach( var entry in Item.AccountingFieldContainers )
            {
                if( entry.Restriction == LantavoAccountingFieldRestriction.None )
                    baseResult.Add( "Restriction" + entry.Specifier.ToString() );
                if( string.IsNullOrWhiteSpace( entry.DisplayName ) )
                    baseResult.Add( "DisplayName" + entry.Specifier.ToString() );
            }
            return baseResult;
        }
    }
}
