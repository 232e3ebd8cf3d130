/*
 * Wraps an image from the image table in a round border inside a fixed-size Viewbox; releasing the
 * left mouse button passes the stored tag to the callback. ActivateProgrammatically and
 * DeactivateProgrammatically only change the border's highlight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Elements
{
    public delegate void delegate_on_click(object tag);

    /// <summary>
    /// Bouton fait d'une image (la Viewbox "name" de la table image) ; un clic appelle onClick(tag).
    /// </summary>
    public class ButtonImage
    {
        private readonly Border _border;

        public ButtonImage(string name, string toolTip, delegate_on_click onClick, object tag, int size)
        {
            Name = name;
            Tag = tag;
            // A corner radius of half the size makes the highlight round, e.g. size 25 gives 12.5.
            _border = new Border { Child = Tools.Inst.GetViewbox(name), CornerRadius = new CornerRadius(size / 2.0), Background = Brushes.Transparent };
            // A blank tooltip becomes null, so no empty tooltip pops up.
            ViewBoxContent = new Viewbox
            {
                Child = _border,
                Width = size,
                Height = size,
                Cursor = Cursors.Hand,
                ToolTip = string.IsNullOrWhiteSpace(toolTip) ? null : toolTip
            };
            // The null-conditional call lets a button be built without a handler.
            ViewBoxContent.MouseLeftButtonUp += (sender, e) => onClick?.Invoke(Tag);
        }

        /// <summary>
        /// The same button with no tooltip.
        /// </summary>
        public ButtonImage(string name, delegate_on_click onClick, object tag, int size) : this(name, null, onClick, tag, size)
        {
        }

        public string Name { get; }

        public object Tag { get; }

        public Viewbox ViewBoxContent { get; }

        public bool Selected { get; set; }

        public void ActivateProgrammatically()
        {
            _border.Background = ColorEdit.PrimaryTransparent;
        }

        public void DeactivateProgrammatically()
        {
            _border.Background = Brushes.Transparent;
        }
    }
}
