/*
 * Editor entry for a group-role pair, with the same type as original and edited item; it adds
 * nothing to LantavoEditorEntryBase.
 */
using System;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiGroupRolePairEditorEntry : LantavoEditorEntryBase<LantavoUiGroupRolePair, LantavoUiGroupRolePair>
    {
        #region <====== Constructor ======>

        public LantavoUiGroupRolePairEditorEntry(LantavoUiGroupRolePair original, Action<LantavoUiGroupRolePair> resetAction)
            : base(original, resetAction)
        {
        }

        #endregion
    }
}
