/*
 * Concrete editor entry for LantavoAccountingItem that takes its password, display-name and
 * active-state rules from the base chain without change.
 */
using System;

using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem
{
    public class LantavoAccountingItemEditorEntry
        : LantavoPasswordAccountingItemEditorEntryBase<LantavoAccountingItem>
    {
        public LantavoAccountingItemEditorEntry( LantavoAccountingItem original, Action<LantavoAccountingItem> resetAction )
            : base( original, resetAction )
        {
        }
    }
}
