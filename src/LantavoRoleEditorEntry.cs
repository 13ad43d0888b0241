/*
 * Concrete editor entry for roles that applies the accounting-item display-name and active-state
 * rules to LantavoRole without additions.
 */
using System;

using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem
{
    public class LantavoRoleEditorEntry
        : LantavoAccountingItemEditorEntryBase<LantavoRole>
    {
        public LantavoRoleEditorEntry( LantavoRole original, Action<LantavoRole> resetAction )
            : base( original, resetAction )
        {
        }
    }
}
