/*
 * Sets its own type as the default style key, so WPF looks up a ResizeRotateChrome style for it.
 */
using System.Windows.Controls;
using System.Windows;

namespace editor
{
    public class ResizeRotateChrome:Control
    {
        static ResizeRotateChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome),new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
        }


    }
}
