using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A slider over the byte positions of a card's data (0 to 1023) with a selection range.
    /// </summary>
    public class LantavoByteRangeSlider : Slider
    {
        public LantavoByteRangeSlider()
        {
            Minimum = 0;
            Maximum = 1023;
            IsSnapToTickEnabled = true;
            TickFrequency = 1;
            IsSelectionRangeEnabled = true;
        }
    }
}
