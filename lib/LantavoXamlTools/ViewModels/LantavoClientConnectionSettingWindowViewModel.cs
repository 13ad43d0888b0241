namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// The window around the connection setting control (whose view model is separate).
    /// </summary>
    public class LantavoClientConnectionSettingWindowViewModel : LantavoWindowViewModel
    {
        public LantavoClientConnectionSettingWindowViewModel()
            : base( true )
        {
        }
    }
}
