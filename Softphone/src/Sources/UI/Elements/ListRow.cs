/*
 * Creates list rows as grids with one star-width column per text, each text trimmed with an
 * ellipsis, and a last fixed-width column for the buttons. The first text is drawn in medium
 * weight and primary colour, left-aligned, and the others are centred. NumberButtons builds the
 * call-back and add-contact pair that CallHistoryPanel places in that last column.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Softphone.Sources.Calls;
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Elements
{
    /// <summary>
    /// Une ligne des listes des panneaux (ListVirtual) : une colonne par texte, puis ses boutons.
    /// Les colonnes sont celles de Columns, pour s'aligner sur une SortBar.
    /// </summary>
    public static class ListRow
    {
        /// <summary>
        /// Read on each use, so the width follows the current zoom; the history SortBar uses the
        /// same value for its actions column, so headers and rows line up.
        /// </summary>
        public static GridLength ActionsWidth => new GridLength(Tools.Inst.GetDoubleDB("list_row_actions_width") * Tools.Inst.GetZoom());

        public static Grid Create(GroupButtonImage buttons, params string[] texts)
        {
            double zoom = Tools.Inst.GetZoom();
            Grid row = new Grid
            {
                Height = Tools.Inst.GetDoubleDB("call_history_panel_call_height") * zoom,
                Background = ColorEdit.White,
                Margin = new Thickness(10, 0, 10, Tools.Inst.GetDoubleDB("call_history_panel_call_separator_height"))
            };
            // Each text column is star-sized, so with three texts each gets a third of the width
            // left after the actions column.
            for (int i = 0; i < texts.Length; i++)
            {
                row.ColumnDefinitions.Add(new ColumnDefinition());
                TextBlock text = new TextBlock
                {
                    Text = texts[i],
                    Foreground = i == 0 ? ColorEdit.Primary : ColorEdit.Anthracite,
                    FontWeight = i == 0 ? FontWeights.Medium : FontWeights.Normal,
                    FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * zoom,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = i == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(text, i);
                row.Children.Add(text);
            }
            // Added even when buttons is null, so rows with and without buttons keep the same
            // column widths.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = ActionsWidth });
            if (buttons != null)
            {
                // The buttons' column index equals the text count, e.g. four texts put the buttons
                // in column 4.
                Grid.SetColumn(buttons.StackPanel, texts.Length);
                row.Children.Add(buttons.StackPanel);
            }
            return row;
        }

        /// <summary>
        /// Les boutons d'une ligne d'historique : rappeler le numéro, ou en faire un contact.
        /// </summary>
        public static GroupButtonImage NumberButtons(string number, ContactPopUp contactPopUp)
        {
            // The number travels as each button's tag and is cast back to string in the handlers;
            // the phone button starts the call on the active call panel.
            return new GroupButtonImage(new List<ButtonImage>
            {
                new ButtonImage("phone", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_call_phone"), tag => ManagePanel.CallPanel.ActiveCall.StartCall((string)tag), number, 25),
                new ButtonImage("addcontact", Tools.Inst.GetStringDB(Tools.table.language, "title_add_contact"), tag =>
                {
                    // TypePopup is set before Show, and the number is converted to national format
                    // for the form.
                    contactPopUp.TypePopup = 0;
                    contactPopUp.Show(Tools.Inst.FormatNumberToNationalFormat((string)tag));
                }, number, 25)
            }, null, 5);
        }
    }
}
