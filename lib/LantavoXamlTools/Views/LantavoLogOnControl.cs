using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using De.Lantavo.Client.XamlTools.ViewModels;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// User name, password and a log-on button over a LantavoLogOnViewModel (the DataContext);
    /// a line tells when the log-on failed. The password box is emptied after a log-on.
    /// </summary>
    public class LantavoLogOnControl : UserControl
    {
        private readonly PasswordBox _passwordBox = new PasswordBox { Margin = new Thickness( 0, 0, 0, 4 ) };

        public LantavoLogOnControl()
        {
            var userName = new TextBox { Margin = new Thickness( 0, 0, 0, 4 ) };
            userName.SetBinding( TextBox.TextProperty, new Binding( nameof( LantavoLogOnViewModel.UserName ) ) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } );

            _passwordBox.PasswordChanged += ( s, e ) =>
            {
                if( DataContext is LantavoLogOnViewModel viewModel )
                {
                    viewModel.Password = _passwordBox.Password;
                }
            };
            DataContextChanged += ( s, e ) =>
            {
                if( e.OldValue is LantavoLogOnViewModel oldViewModel )
                {
                    oldViewModel.LogOnSucceeded -= ViewModel_LogOnSucceeded;
                }
                if( e.NewValue is LantavoLogOnViewModel newViewModel )
                {
                    newViewModel.LogOnSucceeded += ViewModel_LogOnSucceeded;
                }
            };

            var logOnButton = new Button { IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75 };
            LocalizedExtension.Bind( logOnButton, ContentProperty, "_Control_LogOn" );
            logOnButton.SetBinding( Button.CommandProperty, new Binding( nameof( LantavoLogOnViewModel.LogOnCommand ) ) );

            var failed = LocalizedExtension.Bind( new TextBlock { Foreground = System.Windows.Media.Brushes.Red }, TextBlock.TextProperty, "_Control_LogOnFailed" );
            failed.SetBinding( VisibilityProperty, new Binding( nameof( LantavoLogOnViewModel.LogOnFailed ) ) { Converter = new BooleanToVisibilityConverter() } );

            var panel = new StackPanel { Margin = new Thickness( 10 ), MinWidth = 200 };
            panel.Children.Add( LocalizedExtension.Bind( new TextBlock(), TextBlock.TextProperty, "_Control_UserName" ) );
            panel.Children.Add( userName );
            panel.Children.Add( LocalizedExtension.Bind( new TextBlock(), TextBlock.TextProperty, "_Control_Password" ) );
            panel.Children.Add( _passwordBox );
            panel.Children.Add( failed );
            panel.Children.Add( logOnButton );
            Content = panel;
        }

        /// <summary>
        /// The view model drops the password after a log-on; the box follows.
        /// </summary>
        private void ViewModel_LogOnSucceeded( object sender, System.EventArgs e )
        {
            _passwordBox.Clear();
        }
    }
}
