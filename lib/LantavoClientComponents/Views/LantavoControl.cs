using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Base of the program's views.
    /// </summary>
    public class LantavoControl : UserControl
    {
    }
}
