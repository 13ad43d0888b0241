using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// The button of a window's closing action (OK, Close).
    /// </summary>
    public class LantavoActionButton : Button
    {
        public LantavoActionButton()
        {
            MinWidth = 75;
        }
    }
}
