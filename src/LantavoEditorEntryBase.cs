/*
 * Keeps a working copy (Item) of an optional original object and reports whether the entry is new,
 * editable, edited, valid, and whether the original changed underneath it, each as a notifying
 * property. Initialize must be called exactly once before Reset, validation or Cleanup, which
 * throw otherwise; until then the status getters report false and an empty invalid list.
 * Initialize fills Item from the original or from the reset action and subscribes to both objects.
 * Edits to Item recompute the status. A change to the original is copied into an unedited Item, or
 * flagged as OriginalChanged when local edits exist. Cleanup removes both subscriptions and runs a
 * subclass hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using LantavoNewToolsPortable = De.Lantavo.Common.LantavoNewToolsPortable;
using CallerMemberName = System.Runtime.CompilerServices.CallerMemberNameAttribute;

namespace De.Lantavo.TrackSystem
{
    public abstract class LantavoEditorEntryBase<TOriginal,TItem>
        : ILantavoEditorEntry, INotifyPropertyChanged, ILantavoCleanup
        where TOriginal : INotifyPropertyChanged
        where TItem : class, ILantavoManipulateContent<TOriginal,LantavoFullPartialMode>, INotifyPropertyChanged, new()
    {
        /// <summary>
        /// Used only when there is no original, to fill the fresh Item on Reset. It may be null, in
        /// which case Reset leaves Item as constructed.
        /// </summary>
        private readonly Action<TItem> _resetAction;
        private bool _initialized;
        private bool _isEditable;
        private bool _isEdited;
        /// <summary>
        /// Null means no validation result is stored, and a non-null list is the last stored
        /// result. ToString shows the null state as "±".
        /// </summary>
        IEnumerable<string> _invalidProperties;
        private bool _originalChanged;

        /// <summary>
        /// A null Original marks the entry as new. Item is created once in the constructor and
        /// stays the same instance afterwards.
        /// </summary>
        public TOriginal Original { get; }
        public TItem Item { get; }

        public bool IsNew
        {
            get
            {
                return _initialized
                    && Original == null;
            }
        }

        public bool IsEditable
        {
            get { return _initialized && _isEditable; }
            private set
            {
                if( _isEditable != value )
                {
                    _isEditable = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEdited
        {
            get { return _initialized && _isEdited; }
            private set
            {
                if( _isEdited != value )
                {
                    _isEdited = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts true, so IsValid reports true after Initialize until a non-empty invalid list is
        /// stored.
        /// </summary>
        private bool _isValid = true;
        public bool IsValid
        {
            get
            {
                return _initialized
                    && _isValid;
            }
            private set
            {
                if( _isValid != value )
                {
                    _isValid = value;
                    OnPropertyChanged();
                }
            }
        }

        public IEnumerable<string> InvalidProperties
        {
            get
            {
                return _initialized
                    ? _invalidProperties
                    : new List<string>();
            }
            // The setter compares references, so storing a different list with the same entries
            // still raises a notification. IsValid becomes true for both null and empty lists.
            private set
            {
                if( !ReferenceEquals( _invalidProperties, value ) )
                {
                    _invalidProperties = value;
                    IsValid = value.IsNullOrEmpty();
                    OnPropertyChanged();
                }
            }
        }

        public bool OriginalChanged
        {
            get
            {
                return _initialized
                    && _originalChanged;
            }
            private set
            {
                if( _originalChanged != value )
                {
                    _originalChanged = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The constructor neither copies content nor subscribes to events; both wait for
        /// Initialize.
        /// </summary>
        protected LantavoEditorEntryBase( TOriginal original, Action<TItem> resetAction )
        {
            _resetAction = resetAction;
            Original = original;
            Item = new TItem();
        }

        public void Initialize()
        {
            if( _initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );
            // The flag is set before Reset because Reset throws on an uninitialized entry.
            _initialized = true;

            if( Original != null )
                Original.PropertyChanged += Original_PropertyChanged;
            // Reset runs before the Item handler is attached, so filling Item does not trigger a
            // status recomputation for each property.
            Reset();
            Item.PropertyChanged += Item_PropertyChanged;
            // The backing fields are set directly, so no change notifications fire at
            // initialization. A new entry starts as edited.
            _isEditable = IsItemEditable();
            _isEdited = IsNew;
        }

        public void Reset()
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            // Reset only refills Item. Once the Item handler is attached, the change events raised
            // by the refill recompute the status.
            if( Original != null )
                Item.CopyContentFrom( Original, LantavoFullPartialMode.Full );
            else
                _resetAction?.Invoke( Item );
        }

        /// <summary>
        /// nullifyIfValid has three states. Null clears the stored list. True stores the faults, or
        /// null when there are none. False stores the result even when it is empty. For example, an
        /// item with no faults gives null ("±" in ToString) with true, and an empty list
        /// ("-Invalid") with false.
        /// </summary>
        public void UpdateInvalidProperties( bool? nullifyIfValid )
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            if( nullifyIfValid == null )
            {
                InvalidProperties = null;
                return;
            }

            var invalidProperties = InvalidItemProperties();
            if( nullifyIfValid.Value && invalidProperties.IsNullOrEmpty() )
            {
                InvalidProperties = null;
                return;
            }
            InvalidProperties = invalidProperties;
        }

        /// <summary>
        /// Checks a freshly computed fault list rather than the stored one. With no names given, it
        /// reports any fault; otherwise only faults among the names count. For example, faults
        /// {"DisplayName"} checked against ("Password") returns false.
        /// </summary>
        public bool HasAnyInvalidItemProperties( params string[] propertyNames )
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            var invalidProperties = InvalidItemProperties();
            if( invalidProperties == null )
                return false;
            if( propertyNames.IsNullOrEmpty() )
                return invalidProperties.Any();
            return invalidProperties.Intersect( propertyNames ).Any();
        }

        /// <summary>
        /// _initialized stays true after Cleanup, so a later Initialize still throws.
        /// </summary>
        public void Cleanup()
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            if( Original != null )
                Original.PropertyChanged -= Original_PropertyChanged;
            Item.PropertyChanged -= Item_PropertyChanged;
            AdditionalCleanup();
        }

        /// <summary>
        /// Returns a new list on each call, which overrides add their own fault names to.
        /// </summary>
        public virtual IList<string> InvalidItemProperties()
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            return new List<string>();
        }

        public override string ToString()
        {
            // Produces text such as "<item>+New+Editable+Edited-Invalid". The last flag is "±"
            // when no validation result is stored.
            return
                Item +
                (IsNew ? "+" : "-") + "New" +
                (IsEditable ? "+" : "-") + "Editable" +
                (IsEdited ? "+" : "-") + "Edited" +
                (InvalidProperties == null ? "±" : InvalidProperties.Any() ? "+" : "-") + "Invalid";
        }

        protected virtual bool IsItemEditable()
        {
            if( !_initialized )
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat( LantavoCommonResource.SingletonNotInitialized, GetType().FullName ) );

            return true;

        }

        protected virtual void AdditionalCleanup()
        {
        }

        /// <summary>
        /// A new entry always counts as edited; otherwise Item is compared with the original in
        /// partial mode.
        /// </summary>
        private bool IsItemEdited()
        {
            return
                IsNew ||
                !Item.ContentEquals( Original, LantavoFullPartialMode.Partial );
        }

        /// <summary>
        /// Runs after each change to Item. Revalidation happens only while a result is stored, and
        /// passing true drops that result back to null once the item becomes valid.
        /// </summary>
        private void UpdateEditorItemRelatedProperties()
        {
            IsEditable = IsItemEditable();
            IsEdited = IsItemEdited();
            if( InvalidProperties != null )
                UpdateInvalidProperties( true );
        }

        /// <summary>
        /// With local edits present, Item is kept as it is and only rechecked against the original.
        /// Without edits, the original is copied into Item with the Item handler detached, so the
        /// status is recomputed once rather than per property. OriginalChanged then ends up true
        /// only when the original moved while edits remain.
        /// </summary>
        private void Original_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            try
            {
                if( IsEdited )
                    IsEdited = IsItemEdited();
                else
                {
                    Item.PropertyChanged -= Item_PropertyChanged;
                    Item.CopyContentFrom( Original, LantavoFullPartialMode.Full );
                    Item.PropertyChanged += Item_PropertyChanged;
                    UpdateEditorItemRelatedProperties();
                }
                OriginalChanged = IsEdited;
            }
            catch( Exception ex )
            {
                // Exceptions are traced rather than rethrown, so the code raising the event is not
                // interrupted.
                LantavoTracer.TraceException( ex );
            }
        }

        private void Item_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            try
            {
                UpdateEditorItemRelatedProperties();
                // This line can only keep OriginalChanged true or clear it, never set it. It
                // clears once Item matches the original again.
                OriginalChanged = OriginalChanged && IsEdited;
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property setter.
        /// </summary>
        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            LantavoNewToolsPortable.Raise( PropertyChanged, this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
