/*
 * Builds one call row as a rounded white border around a four-column grid: a coloured avatar
 * circle with the caller's initial, the name over the number in national format, the duration
 * text, and an optional button group. Name and Number are read from the base Contact after its
 * constructor has run. Minutes is exposed so a call's timer can write into it. Resize computes
 * every size from the zoom and runs once at the end of construction. ContactNotif adds nothing to
 * this layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using softphone;
using softphone.UIElementEdit;
using Softphone.Sources.Calls;
using Softphone.Sources.UI.Elements;

namespace Softphone.Sources.UI
{
    /// <summary>
    /// La ligne d'un appel dans le panneau d'appels : l'avatar, le nom et le numéro, la durée (Minutes) et ses boutons.
    /// </summary>
    public class ContactApp : Contact
    {
        private readonly Ellipse _avatar;
        private readonly TextBlock _initial;
        private readonly TextBlock _name;
        private readonly TextBlock _number;

        public ContactApp(string name, string number, string mail, GroupButtonImage buttons, string time) : base(name, number, mail, buttons, time)
        {
            // The fill is picked from the name by GetAvatarcolor.
            _avatar = new Ellipse { Fill = Tools.Inst.GetAvatarcolor(Name) };
            // A blank or empty name gives no initial; otherwise the first character is
            // upper-cased, e.g. "martin" shows "M".
            _initial = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(Name) ? "" : Name.Substring(0, 1).ToUpper(),
                Foreground = ColorEdit.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _name = new TextBlock { Text = Name, Foreground = ColorEdit.Anthracite, FontWeight = FontWeights.Medium, TextTrimming = TextTrimming.CharacterEllipsis };
            _number = new TextBlock { Text = Tools.Inst.FormatNumberToNational(Number), Foreground = ColorEdit.DarkerGray };
            Minutes = new TextBlock { Text = time, Foreground = ColorEdit.Primary, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 5, 0) };

            Grid grid = new Grid { Margin = new Thickness(5) };
            // Columns are avatar (auto), identity (remaining width), duration (auto) and buttons
            // (auto); only column 1 stretches, so a long name is trimmed with an ellipsis instead
            // of pushing the duration and buttons out.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid avatar = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            avatar.Children.Add(_avatar);
            avatar.Children.Add(_initial);
            // No SetColumn call, so the avatar stays in column 0.
            grid.Children.Add(avatar);
            StackPanel identity = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            identity.Children.Add(_name);
            identity.Children.Add(_number);
            Grid.SetColumn(identity, 1);
            grid.Children.Add(identity);
            Grid.SetColumn(Minutes, 2);
            grid.Children.Add(Minutes);
            // Without buttons, column 3 stays empty and, being auto-sized, takes no width.
            if (buttons != null)
            {
                Grid.SetColumn(buttons.StackPanel, 3);
                grid.Children.Add(buttons.StackPanel);
            }

            // White fill, beige 1-pixel outline and corners of 10; the bottom margin spaces
            // consecutive rows.
            BorderBackground = new BorderRadius().GetCustomBorder(ColorEdit.White, ColorEdit.Beige, new CornerRadius(10), 1);
            BorderBackground.Child = grid;
            BorderBackground.Margin = new Thickness(0, 0, 0, 5);
            Resize();
        }

        /// <summary>La durée de l'appel, tenue à jour par son chronomètre (SipCall.MinutesApp / MinutesNotif).</summary>
        public TextBlock Minutes { get; }

        public Border BorderBackground { get; }

        public void Resize()
        {
            double zoom = Tools.Inst.GetZoom();
            // The avatar is 10 less than the row height, matching the grid's 5-pixel margin on
            // each side; e.g. a height of 50 at zoom 1.2 gives 60 - 10 = 50.
            double size = Tools.Inst.GetDoubleDB("call_history_panel_call_height") * zoom - 10;
            _avatar.Width = _avatar.Height = size;
            _initial.FontSize = _name.FontSize = Minutes.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * zoom;
            // The number is drawn 2 points smaller than the name, e.g. 14 for a name at 16.
            _number.FontSize = _name.FontSize - 2;
        }
    }

    /// <summary>
    /// La ligne d'un appel dans la notification d'appel en cours.
    /// </summary>
    public class ContactNotif : ContactApp
    {
        public ContactNotif(string name, string number, string mail, GroupButtonImage buttons, string time) : base(name, number, mail, buttons, time)
        {
        }
    }
}
