/*
 * Adds accounting-item rules to the generic editor entry. An item whose display name is blank is
 * reported as invalid, and an item that is active is not editable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using LantavoNewToolsPortable = De.Lantavo.Common.LantavoNewToolsPortable;

namespace De.Lantavo.TrackSystem
{
    public abstract class LantavoAccountingItemEditorEntryBase<TItem> : LantavoEditorEntryBase<TItem,TItem>
        where TItem : class, ILantavoAccountingItem, ILantavoManipulateContent<TItem,LantavoFullPartialMode>, INotifyPropertyChanged, new()
    {
        protected LantavoAccountingItemEditorEntryBase( TItem original, Action<TItem> resetAction )
            : base( original, resetAction )
        {
        }

        public override IList<string> InvalidItemProperties()
        {
            var baseResult = base.InvalidItemProperties();
            // A name made only of whitespace counts as blank, so "  " adds "DisplayName" to the
            // list the base returned.
            if( string.IsNullOrWhiteSpace( Item.DisplayName ) )
                baseResult.Add( "DisplayName" );
            return baseResult;
        }

        protected override bool IsItemEditable()
        {
            // The base check runs first, so an uninitialized entry throws before Item.IsActive is
            // read.
            return base.IsItemEditable()
                && !Item.IsActive;
        }
    }
}
