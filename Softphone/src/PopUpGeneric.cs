/*
 * Holds the three nested grids of an overlay popup: a dimmed background that covers the window, a
 * centred frame inside it, and the content grid inside that frame. Show and Hide switch the
 * background's visibility and keep IsShow in step with it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace softphone
{
    /// <summary>
    /// Base des popups : un fond qui couvre la fenêtre (GridBackground), le cadre centré (GridContent) et son contenu (GridData).
    /// </summary>
    public class PopUpGeneric
    {
        public PopUpGeneric()
        {
            GridData = new Grid();
            GridContent = new Grid { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            GridContent.Children.Add(GridData);
            // Black at alpha 128 of 255 dims what lies beneath by about half. The overlay starts
            // collapsed.
            GridBackground = new Grid { Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), Visibility = Visibility.Collapsed };
            GridBackground.Children.Add(GridContent);
        }

        public Grid GridBackground { get; }

        public Grid GridContent { get; }

        public Grid GridData { get; }

        public bool IsShow { get; set; }

        /// <summary>
        /// Virtual so that derived popups can extend showing; Hide is not virtual.
        /// </summary>
        public virtual void Show()
        {
            GridBackground.Visibility = Visibility.Visible;
            IsShow = true;
        }

        public void Hide()
        {
            GridBackground.Visibility = Visibility.Collapsed;
            IsShow = false;
        }
    }
}
