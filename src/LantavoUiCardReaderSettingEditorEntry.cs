/*
 * Editor entry for a card reader setting, using the same type for the original and the edited
 * item; its behavior comes from LantavoEditorEntryBase.
 */
using System;
using System.Collections.Generic;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiCardReaderSettingEditorEntry : LantavoEditorEntryBase<LantavoUiCardReaderSetting, LantavoUiCardReaderSetting>
    {
        #region <====== Constructor ======>

        public LantavoUiCardReaderSettingEditorEntry(LantavoUiCardReaderSetting original, Action<LantavoUiCardReaderSetting> resetAction)
            : base(original, resetAction)
        {
        }

        #endregion

        #region <====== Überschriebene Methoden ======>

        /// <summary>
        /// Adds no checks and returns the base result as is.
        /// </summary>
        public override IList<string> InvalidItemProperties()
        {
            return base.InvalidItemProperties();
        }

        #endregion
    }
}
