/*
 * Editor entry for a user account that extends the password-aware base entry with two rules.
 * Validation also reports Roles when the user has none, and the item counts as editable only if
 * the base allows it and the user is local.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUserEditorEntry : LantavoPasswordAccountingItemEditorEntryBase<LantavoUser>
    {
        #region <====== Constructor ======>

        public LantavoUserEditorEntry(LantavoUser original, Action<LantavoUser> resetAction)
            : base(original, resetAction)
        {
        }

        #endregion

        #region <====== Überschriebene Methoden ======>

        public override IList<string> InvalidItemProperties()
        {
            IList<string> ret = base.InvalidItemProperties();

            // Der Account muss in mindestens 1 Rolle enthalten sein.
            if (!Item.Roles.Any())
                ret.Add(nameof(Item.Roles));

            return ret;
        }

        protected override bool IsItemEditable()
        {
            // Nur lokale Server-Accounts sind bearbeitbar.
            return base.IsItemEditable() && Item.IsLocal;
        }

        #endregion
    }
}
