/*
 * Gives the client connection settings control its view model for the track system's client
 * setting type. All behaviour comes from the generic base class.
 */
using System;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.TrackSystem;
using Ninject;

namespace De.Lantavo.TrackSystem.ViewModel
{
    public class LantavoClientConnectionSettingControlViewModel : LantavoClientConnectionSettingControlViewModelBase<LantavoTrackClientSetting>
    {
        #region Construction

        [Inject]
        public LantavoClientConnectionSettingControlViewModel(ILantavoClientSettingController<LantavoTrackClientSetting> clientSettingController)
            : base(clientSettingController)
        {
            // The base constructor has already received the argument before this check runs, so a
            // null reaches the base first.
            if (clientSettingController == null)
            {
                throw new ArgumentNullException(nameof(clientSettingController));
            }
        }

        #endregion Construction
    }
}
