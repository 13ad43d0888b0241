using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Walks the visual tree; between a popup and its content, and where the visual tree ends, the
    /// logical tree.
    /// </summary>
    public static class LantavoVisualTreeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself first when includeSelf), or null.
        /// </summary>
        public static T GetAncestor<T>( this DependencyObject element, bool includeSelf = false )
            where T : DependencyObject
        {
            var current = includeSelf ? element : GetParent( element );

            while( current != null && current is not T )
            {
                current = GetParent( current );
            }

            return current as T;
        }

        /// <summary>
        /// All descendants of type T, depth first (the element itself first when includeSelf).
        /// </summary>
        public static IEnumerable<T> GetDescendants<T>( this DependencyObject element, bool includeSelf = false )
            where T : DependencyObject
        {
            if( includeSelf && element is T self )
            {
                yield return self;
            }

            foreach( var child in GetChildren( element ) )
            {
                foreach( var descendant in child.GetDescendants<T>( true ) )
                {
                    yield return descendant;
                }
            }
        }

        private static DependencyObject GetParent( DependencyObject element )
        {
            if( element is FrameworkElement { Parent: Popup popup } )
            {
                return popup;
            }

            var parent = element is Visual ? VisualTreeHelper.GetParent( element ) : null;

            return parent ?? LogicalTreeHelper.GetParent( element );
        }

        private static IEnumerable<DependencyObject> GetChildren( DependencyObject element )
        {
            if( element is Popup popup )
            {
                return popup.Child is null ? Enumerable.Empty<DependencyObject>() : new DependencyObject[] { popup.Child };
            }

            if( element is not Visual || VisualTreeHelper.GetChildrenCount( element ) == 0 )
            {
                return LogicalTreeHelper.GetChildren( element ).OfType<DependencyObject>();
            }

            return Enumerable.Range( 0, VisualTreeHelper.GetChildrenCount( element ) ).Select( i => VisualTreeHelper.GetChild( element, i ) );
        }
    }
}
