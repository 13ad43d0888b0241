/*
 * Code-behind for the printer status control; it only loads its XAML and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoPrinterStatusControl.xaml
    /// </summary>
    public partial class LantavoPrinterStatusControl
    {
        public LantavoPrinterStatusControl()
        {
            InitializeComponent();
        }
    }
}
