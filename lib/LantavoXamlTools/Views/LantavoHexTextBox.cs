/*
 * Keeps the text to hexadecimal digits. Typed text is blocked in the preview stage before the box
 * takes it. A paste containing any other character is cancelled as a whole.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A text box that takes hexadecimal digits only (typed or pasted).
    /// </summary>
    public class LantavoHexTextBox : TextBox
    {
        public LantavoHexTextBox()
        {
            // Makes typed a-f appear as A-F.
            CharacterCasing = CharacterCasing.Upper;
            DataObject.AddPastingHandler( this, OnPasting );
        }

        protected override void OnPreviewTextInput( TextCompositionEventArgs e )
        {
            e.Handled = !IsHex( e.Text );
            base.OnPreviewTextInput( e );
        }

        private static void OnPasting( object sender, DataObjectPastingEventArgs e )
        {
            if( !IsHex( e.DataObject.GetData( typeof( string ) ) as string ) )
            {
                e.CancelCommand();
            }
        }

        private static bool IsHex( string text )
        {
            // An empty string passes, since All is true when there are no characters. A paste
            // without string data gives null and is refused.
            return text is not null && text.All( Uri.IsHexDigit );
        }
    }
}
