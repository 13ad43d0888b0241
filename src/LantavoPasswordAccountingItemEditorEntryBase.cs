/*
 * Extends the accounting editor entry with a three-state PasswordSet flag that decides whether the
 * password is validated. For an existing item the flag starts null, so an untouched password is
 * not checked. For a new item it starts as the result of the item's password check. Changing
 * Item.Password sets the flag to true, except when an existing item's password becomes null, which
 * returns the flag to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem
{
    public abstract class LantavoPasswordAccountingItemEditorEntryBase<TItem>
        : LantavoAccountingItemEditorEntryBase<TItem>
        where TItem : LantavoPasswordAccountingBase, ILantavoManipulateContent<TItem, LantavoFullPartialMode>, INotifyPropertyChanged, new()
    {
        private bool? _passwordSet;
        public bool? PasswordSet
        {
            get { return _passwordSet; }
            private set
            {
                if( _passwordSet != value )
                {
                    _passwordSet = value;
                    OnPropertyChanged();
                }
            }
        }

        public LantavoPasswordAccountingItemEditorEntryBase( TItem original, Action<TItem> resetAction )
            : base( original, resetAction )
        {
            _passwordSet = Original != null ? (bool?)null : Item.IsValidPassword( Item.Password );
            // Subscribing in the constructor, before Initialize, means a Password change raised
            // while Initialize's Reset fills Item also updates the flag.
            Item.PropertyChanged += Item_PropertyChanged;
        }

        public override IList<string> InvalidItemProperties()
        {
            var baseResult = base.InvalidItemProperties();
            // A new item with an invalid password has PasswordSet false, which HasValue accepts,
            // so "Password" is reported. An untouched existing item has null and is skipped.
            if( PasswordSet.HasValue && !Item.IsValidPassword( Item.Password ) )
                baseResult.Add( "Password" );
            return baseResult;
        }

        /// <summary>
        /// This handler is separate from the base class's private Item handler, and both run on
        /// each change.
        /// </summary>
        private void Item_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            try
            {
                if( e.PropertyName == "Password" )
                {
                    if( !IsNew && Item.Password == null )
                        PasswordSet = null;
                    else
                        PasswordSet = true;
                }
            }
            catch( Exception ex )
            {
                LantavoTracer.TraceException( ex );
            }
        }

    }
}
