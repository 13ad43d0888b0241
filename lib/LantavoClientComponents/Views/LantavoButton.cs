using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// The program's plain command button.
    /// </summary>
    public class LantavoButton : Button
    {
    }
}
