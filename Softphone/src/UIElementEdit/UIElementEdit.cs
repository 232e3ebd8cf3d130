/*
 * Shared styling helpers for the WPF interface: the application's color brushes and small control
 * subclasses that apply common settings when they are constructed. Sizes are read from the
 * settings database and multiplied by the current zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace softphone.UIElementEdit
{
    /// <summary>
    /// Couleurs de l'application.
    /// </summary>
    public static class ColorEdit
    {
        /// <summary>
        /// Each transparent variant repeats the same color at alpha 128, about half opacity.
        /// </summary>
        public static readonly SolidColorBrush Primary = Brush(255, 12, 0, 255);
        public static readonly SolidColorBrush PrimaryTransparent = Brush(128, 12, 0, 255);
        public static readonly SolidColorBrush Red = Brush(255, 229, 57, 53);
        public static readonly SolidColorBrush RedTransparent = Brush(128, 229, 57, 53);
        public static readonly SolidColorBrush Orange = Brush(255, 244, 163, 0);
        public static readonly SolidColorBrush OrangeTransparent = Brush(128, 244, 163, 0);
        public static readonly SolidColorBrush Beige = Brush(255, 247, 245, 240);
        public static readonly SolidColorBrush Anthracite = Brush(255, 60, 60, 60);
        public static readonly SolidColorBrush DarkerGray = Brush(255, 110, 110, 110);
        public static readonly SolidColorBrush Black = Brush(255, 0, 0, 0);
        public static readonly SolidColorBrush White = Brush(255, 255, 255, 255);

        private static SolidColorBrush Brush(byte a, byte r, byte g, byte b)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            // A frozen brush is read-only, so the same instance can be shared by every control and
            // thread.
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>
    /// Bouton arrondi (style RoundedButton) : son texte est celui de la clé de langue, sa taille celle des boutons des popups.
    /// </summary>
    public class ButtonEdit : Button
    {
        public ButtonEdit(string textKey, Brush background)
        {
            Content = Tools.Inst.GetStringDB(Tools.table.language, textKey);
            Style = (Style)Application.Current.Resources["RoundedButton"];
            Background = background;
            Foreground = ColorEdit.White;
            // Height and font size are computed once, here, from the popup button settings
            // multiplied by the zoom.
            Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height") * Tools.Inst.GetZoom();
            FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size") * Tools.Inst.GetZoom();
        }
    }

    /// <summary>
    /// Grille en lignes : chaque élément sur sa ligne, à sa hauteur, le dernier prenant la place qui reste.
    /// </summary>
    public class GridEdit : Grid
    {
        public GridEdit(params UIElement[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                // Every row but the last sizes to its content, and the last takes the remaining
                // space. Three elements give Auto, Auto, Star, a single element gets one Star row,
                // and no elements leave an empty grid.
                RowDefinitions.Add(new RowDefinition { Height = i < rows.Length - 1 ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
                SetRow(rows[i], i);
                Children.Add(rows[i]);
            }
        }
    }

    public class TextBoxEdit : TextBox
    {
        public TextBoxEdit()
        {
            VerticalContentAlignment = VerticalAlignment.Center;
            // The border brush is the same beige as the panel background.
            BorderBrush = ColorEdit.Beige;
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }

    /// <summary>
    /// Champ de saisie dans un cadre arrondi, le libellé en info-bulle.
    /// </summary>
    public class TextBoxLabelEdit
    {
        private readonly TextBoxEdit _textBox;
        private readonly Border _border;

        public TextBoxLabelEdit(string label)
        {
            // The text box is borderless and transparent so that only the rounded Border shows.
            // The label appears only as a tooltip.
            _textBox = new TextBoxEdit { ToolTip = label, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            _border = new Border
            {
                Child = _textBox,
                Background = ColorEdit.White,
                BorderBrush = ColorEdit.Beige,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Margin = new Thickness(5, 0, 5, 5)
            };
        }

        /// <summary>
        /// The TextBox already has the Border as its parent, so callers put Border() in the layout
        /// and use TextBox() for the text and its events.
        /// </summary>
        public TextBox TextBox() => _textBox;

        public Border Border() => _border;
    }
}
