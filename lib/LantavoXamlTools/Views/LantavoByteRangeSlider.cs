/*
 * Builds two Slider controls in code, stacked vertically with start above end. Each slider is
 * bound two-way to one selection property, and both take this control's Maximum as their upper
 * bound. The sliders keep the minimum of 0 that Slider starts with.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Two sliders that choose a range of byte positions: SelectionStart and SelectionEnd, from 0 to
    /// Maximum, both bound two-way by default.
    /// </summary>
    public class LantavoByteRangeSlider : ContentControl
    {
        /// <summary>
        /// With the default 1023.0 and a minimum of 0, each slider offers 1024 whole positions.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register( nameof( Maximum ), typeof( double ), typeof( LantavoByteRangeSlider ), new PropertyMetadata( 1023.0 ) );

        /// <summary>
        /// BindsTwoWayByDefault lets a plain XAML binding write slider moves back into the view
        /// model without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty =
            DependencyProperty.Register( nameof( SelectionStart ), typeof( double ), typeof( LantavoByteRangeSlider ), new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

        public static readonly DependencyProperty SelectionEndProperty =
            DependencyProperty.Register( nameof( SelectionEnd ), typeof( double ), typeof( LantavoByteRangeSlider ), new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

        public LantavoByteRangeSlider()
        {
            var panel = new StackPanel();
            panel.Children.Add( CreateSlider( SelectionStartProperty ) );
            panel.Children.Add( CreateSlider( SelectionEndProperty ) );
            Content = panel;
        }

        public double Maximum
        {
            get { return (double)GetValue( MaximumProperty ); }
            set { SetValue( MaximumProperty, value ); }
        }

        public double SelectionStart
        {
            get { return (double)GetValue( SelectionStartProperty ); }
            set { SetValue( SelectionStartProperty, value ); }
        }

        public double SelectionEnd
        {
            get { return (double)GetValue( SelectionEndProperty ); }
            set { SetValue( SelectionEndProperty, value ); }
        }

        /// <summary>
        /// Snapping with TickFrequency 1 keeps values whole, so a drag to 12.6 lands on 13. The
        /// automatic tool tip shows the value while dragging.
        /// </summary>
        private Slider CreateSlider( DependencyProperty property )
        {
            var slider = new Slider { IsSnapToTickEnabled = true, TickFrequency = 1, AutoToolTipPlacement = AutoToolTipPlacement.TopLeft };
            // A change of Maximum reaches both sliders through this binding.
            slider.SetBinding( RangeBase.MaximumProperty, new Binding( nameof( Maximum ) ) { Source = this } );
            // The registered name of the dependency property is used as the path, so it reaches
            // the matching CLR wrapper on this control. TwoWay carries the slider's value back
            // into that property.
            slider.SetBinding( RangeBase.ValueProperty, new Binding( property.Name ) { Source = this, Mode = BindingMode.TwoWay } );
            return slider;
        }
    }
}
