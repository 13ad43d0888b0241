/*
 * UI copy of an accounting field container. It holds an editable restriction, display name,
 * localization key and tag id, plus the list of restriction choices offered. Copying from a model
 * container installs that container as a source, and its ActiveItemsUpdatedSuccessfully event
 * re-evaluates the choices on the application dispatcher. Mandatory and Optional are offered from
 * construction. Readonly and Invisible are added whenever an update finds active items or no known
 * list, and removed when the list is empty. Specifier is fixed at construction and, together with
 * TagId, keys the two static comparers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using LantavoTracer = De.Lantavo.Common.LantavoTracer;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiAccountingFieldContainer : LantavoOriginalRelatedBase<LantavoAccountingFieldContainer>
    {
        /// <summary>
        /// Changed only through InstallAccountingFieldContainer, which moves the single event
        /// subscription along with it.
        /// </summary>
        private LantavoAccountingFieldContainer _accountingFieldContainer;
        private LantavoAccountingFieldRestriction _restriction;
        private string _displayName;
        private string _localizationKey;
        private int _tagId;

        /// <summary>
        /// Set only by the constructor; neither copy method changes it.
        /// </summary>
        public int Specifier { get; }
        public ObservableCollection<LantavoAccountingFieldRestriction> Restrictions { get; } =
            new ObservableCollection<LantavoAccountingFieldRestriction>();
        public LantavoAccountingFieldRestriction Restriction
        {
            get { return _restriction; }
            set
            {
                if( _restriction != value )
                {
                    _restriction = value;
                    OnPropertyChanged();
                }
            }
        }
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if( _displayName != value )
                {
                    _displayName = value;
                    OnPropertyChanged();
                }
            }
        }
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set
            {
                if( _localizationKey != value )
                {
                    _localizationKey = value;
                    OnPropertyChanged();
                }
            }
        }
        public int TagId
        {
            get { return _tagId; }
            set
            {
                if( _tagId != value )
                {
                    _tagId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only two choices exist at first. Readonly and Invisible come from UpdateRestrictions,
        /// which this constructor does not call.
        /// </summary>
        public LantavoUiAccountingFieldContainer( int specifier )
        {
            Specifier = specifier;

            Restrictions.Add( LantavoAccountingFieldRestriction.Mandatory );
            Restrictions.Add( LantavoAccountingFieldRestriction.Optional );
        }

        public LantavoUiAccountingFieldContainer( LantavoAccountingFieldContainer other, int specifier )
            : this( specifier )
        {
            // The copy installs other as the source, so the choices are evaluated right away.
            CopyContentFrom( other, LantavoFullPartialMode.Full );
        }

        /// <summary>
        /// Exceptions are traced rather than rethrown, so the source container's event raising
        /// continues.
        /// </summary>
        private void AccountingFieldContainer_ActiveItemsUpdatedSuccessfully( object sender, EventArgs e )
        {
            try
            {
                UpdateRestrictionsUsingDispatcher();
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
        }

        #region Custom implementation of content copy and comparison

        /// <summary>
        /// The copy shares the other wrapper's source container, so this instance subscribes to the
        /// same event. A wrapper without a source detaches this one's source.
        /// </summary>
        public void CopyContentFrom( LantavoUiAccountingFieldContainer other )
        {
            if( other != null )
            {
                Restriction = other.Restriction;
                DisplayName = other.DisplayName;
                LocalizationKey = other.LocalizationKey;
                TagId = other.TagId;
                InstallAccountingFieldContainer( other._accountingFieldContainer );
            }
        }

        /// <summary>
        /// Compares only the four editable values; Specifier and the source container are ignored.
        /// </summary>
        public bool ContentEquals( LantavoUiAccountingFieldContainer other )
        {
            return
                other != null &&
                Restriction == other.Restriction &&
                DisplayName == other.DisplayName &&
                LocalizationKey == other.LocalizationKey &&
                TagId == other.TagId;
        }

        #endregion

        #region Implementation of ILantavoManipulateContent<TModel>

        /// <summary>
        /// The mode is ignored, so full and partial copies behave the same.
        /// </summary>
        public override void CopyContentFrom( LantavoAccountingFieldContainer other, LantavoFullPartialMode mode )
        {
            if( other != null )
            {
                Restriction = other.Restriction;
                DisplayName = other.DisplayName;
                LocalizationKey = other.LocalizationKey;
                TagId = other.TagId;
                InstallAccountingFieldContainer( other );
            }
        }

        /// <summary>
        /// The mode is ignored here too, and the comparison covers the same four values as the
        /// UI-to-UI overload.
        /// </summary>
        public override bool ContentEquals( LantavoAccountingFieldContainer other, LantavoFullPartialMode mode )
        {
            return
                other != null &&
                Restriction == other.Restriction &&
                DisplayName == other.DisplayName &&
                LocalizationKey == other.LocalizationKey &&
                TagId == other.TagId;
        }

        #endregion

        /// <summary>
        /// Two containers are treated as equal when their Specifier values match, whatever else
        /// differs.
        /// </summary>
        public static readonly IEqualityComparer<LantavoUiAccountingFieldContainer> SpecifierComparer = new LantavoTransformationComparer<LantavoUiAccountingFieldContainer,int>( c => c.Specifier );

        /// <summary>
        /// Used by LantavoUiAccountingSetting.ContentEquals to match containers between two lists
        /// by tag id.
        /// </summary>
        public static readonly IEqualityComparer<LantavoUiAccountingFieldContainer> TagIdComparer = new LantavoTransformationComparer<LantavoUiAccountingFieldContainer,int>( c => c.TagId );

        /// <summary>
        /// The old source is unsubscribed first, so a replaced container no longer triggers updates
        /// here. Passing null detaches the source and, since ActiveItems is then unknown, adds
        /// Readonly and Invisible.
        /// </summary>
        internal void InstallAccountingFieldContainer( LantavoAccountingFieldContainer accountingFieldContainer )
        {
            if( _accountingFieldContainer != null )
                _accountingFieldContainer.ActiveItemsUpdatedSuccessfully -= AccountingFieldContainer_ActiveItemsUpdatedSuccessfully;
            _accountingFieldContainer = accountingFieldContainer;
            if( _accountingFieldContainer != null )
                _accountingFieldContainer.ActiveItemsUpdatedSuccessfully += AccountingFieldContainer_ActiveItemsUpdatedSuccessfully;
            UpdateRestrictionsUsingDispatcher();
        }

        private void UpdateRestrictionsUsingDispatcher()
        {
            // Invoke runs UpdateRestrictions synchronously on the application's dispatcher thread,
            // so Restrictions changes only there whichever thread raised the event.
            Application.Current.Dispatcher.Invoke( UpdateRestrictions );
        }

        private void UpdateRestrictions()
        {
            // The choices widen unless a source is installed and its ActiveItems is an empty
            // non-null sequence. For example, three active items give four choices, and an empty
            // list gives two.
            if( _accountingFieldContainer?.ActiveItems == null
              || _accountingFieldContainer.ActiveItems.Any() )
            {
                LantavoTracer.TraceInfo( "UpdateRestrictionsAndRestrictionInner: disable drop-downs" );
                // The Contains checks keep each choice at most once across repeated updates.
                if( !Restrictions.Contains( LantavoAccountingFieldRestriction.Readonly ) )
                    Restrictions.Add( LantavoAccountingFieldRestriction.Readonly );
                if( !Restrictions.Contains( LantavoAccountingFieldRestriction.Invisible ) )
                    Restrictions.Add( LantavoAccountingFieldRestriction.Invisible );
            }
            else
            {
                LantavoTracer.TraceInfo( "UpdateRestrictionsAndRestrictionInner: enable drop-downs" );
                // Removing the choices does not change Restriction, which keeps its current value.
                if( Restrictions.Contains( LantavoAccountingFieldRestriction.Readonly ) )
                    Restrictions.Remove( LantavoAccountingFieldRestriction.Readonly );
                if( Restrictions.Contains( LantavoAccountingFieldRestriction.Invisible ) )
                    Restrictions.Remove( LantavoAccountingFieldRestriction.Invisible );
            }
        }
    }
}
