/*
 * Builds and runs a WPF popup, constructed in code, that edits one supervision button: a label, an
 * action chosen from a combo box, and a recipient line chosen from a second combo box that is
 * refilled for each action. Show loads an existing SupervisionData into the form by decoding its
 * params prefix. That selects the action and, through the action's SelectionChanged handler, fills
 * the recipient list before the matching recipient is looked up. ButtonOK_Click works the other
 * way: it unsubscribes the MQTT event topic of the previous params, encodes the chosen action and
 * recipient line id into label, function and params, starts call-info requests on background
 * threads, registers the button with Tools and subscribes the new topic. The button and oldbutton
 * fields share the object passed to Show, and the SupervisionPanel property must be set before
 * saving because the save ends by focusing it.
 */
using log4net;
using MQTTnet;
using static jalnorel.WindowsApi;
using softphone.Sources.Supervision;
using Softphone.Sources.UI.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using softphone.UIElementEdit;

namespace softphone {
    public class EditButtonPopUp : PopUpGeneric {
        /// <summary>
        /// Logger wrapper used for the debug lines around the MQTT subscribe and unsubscribe calls,
        /// and for errors in the selection and save handlers.
        /// </summary>
        private readonly jalnorel.WindowMessage Message = new jalnorel.WindowMessage(LogManager.GetLogger(typeof(EditButtonPopUp)));
        private Grid grid_form;
        private Grid gridUser;
        /// <summary>
        /// Display names of the actions, parallel to list_action_tag. Entry i appears at combo
        /// index i + 1 because SetControls puts a placeholder item at index 0. For example, entry
        /// 3, "Interception Ring", ends up at combo index 4, which the save handler encodes with
        /// the "1;0;0;" prefix.
        /// </summary>
        private List<string> list_action = new List<string> { "Ne rien faire", "Supervision utilisateur", "Supervision de groupe", "Interception Ring", "Interception Park", "Interception / Transfert Park", "Transfert Park" };
        /// <summary>
        /// Function tag for the list_action entry at the same index. It becomes the ComboBoxItem
        /// Tag, is copied into button.function on save, and Show switches on it when reloading.
        /// Several actions share one tag, so Show tells them apart by the params prefix instead.
        /// </summary>
        private List<string> list_action_tag = new List<string> { "NoAction", "Supervision", "Supervision", "SupWaitQ", "SupWaitQ", "SupWaitQ", "SupWaitQ" };
        /// <summary>
        /// Panel focused at the end of a successful save, set only through the SupervisionPanel
        /// property. If it is still null, the Focus call throws, the generic catch shows the
        /// failure text and the popup stays open.
        /// </summary>
        private SupervisionPanel supervision;
        private Grid grid_line_0;
        private Grid grid_line_1;
        private Grid grid_line_2;
        private Grid grid_line_3;
        private Border rectangle_title;
        private TextBlock textblock_add_contact;
        private TextBlock textblock_share_contact;
        private TextBlock textblock_share_contact_action;
        private UIElementEdit.TextBoxEdit textbox_label;
        private TextBlock textblock_error;
        private ComboBoxEdit combobox_action;
        private ComboBoxEdit combobox_recipient;
        private StackPanel stackpanel_button;
        private Button buttonOK;
        private Button buttonCancel;
        /// <summary>
        /// Button being edited. It is null until Show is given one, and the save handler creates a
        /// fresh one if it is still null.
        /// </summary>
        private jalnorel.WebServices.SupervisionData button;
        /// <summary>
        /// Show assigns the same object to both fields, so oldbutton's params hold the previous
        /// value only until the save handler rewrites button.@params; that is why the unsubscribe
        /// step reads them first.
        /// </summary>
        private jalnorel.WebServices.SupervisionData oldbutton;

        public SupervisionPanel SupervisionPanel {
            get { return supervision; }
            set { supervision = value; }
        }

        /// <summary>
        /// Creates every control first and then lays them out; SetControls relies on all fields
        /// having been allocated by InitializeControls.
        /// </summary>
        public EditButtonPopUp() {
            InitializeControls();
            SetControls();
        }

        /// <summary>
        /// Only allocates the controls; styling, event wiring and placement happen in SetControls.
        /// </summary>
        public void InitializeControls() {
            grid_form = new Grid();
            gridUser = new Grid();
            grid_line_0 = new Grid();
            grid_line_1 = new Grid();
            grid_line_2 = new Grid();
            grid_line_3 = new Grid();
            textblock_share_contact = new TextBlock();
            textblock_share_contact_action = new TextBlock();
            rectangle_title = new Softphone.Sources.UI.Elements.BorderRadius().GetCustomBorder(Brushes.White, Brushes.White, new CornerRadius(10, 10, 0, 0), 1);
            textblock_add_contact = new TextBlock();
            textbox_label = new UIElementEdit.TextBoxEdit();
            textblock_share_contact = new TextBlock();
            combobox_action = new ComboBoxEdit();
            combobox_recipient = new ComboBoxEdit();
            textblock_error = new TextBlock();
            stackpanel_button = new StackPanel();
            buttonOK = new Button();
            buttonCancel = new Button();
        }

        /// <summary>
        /// Lays out a two-row form (a fixed title bar and the field area) inside the base popup's
        /// GridData, wires all event handlers, then calls Resize to apply the zoom. It is meant to
        /// run once, since each call would add rows, columns and handlers again.
        /// </summary>
        public void SetControls() {
            // Title
            grid_form.RowDefinitions.Add(new RowDefinition());
            // A 50-pixel title row; the second, star-sized row takes all the remaining height.
            grid_form.RowDefinitions.Last().Height = new GridLength(50, GridUnitType.Pixel);
            grid_form.RowDefinitions.Add(new RowDefinition());
            grid_form.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);

            textblock_add_contact.Text = Tools.Inst.GetStringDB(Tools.table.language, "button_popup_title");
            textblock_add_contact.FontWeight = FontWeights.Medium;
            textblock_add_contact.Foreground = ColorEdit.Primary;
            textblock_add_contact.VerticalAlignment = VerticalAlignment.Center;
            textblock_add_contact.Margin = new Thickness(30, 0, 0, 0);
            rectangle_title.Child = textblock_add_contact;

            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            // Fields

            gridUser.ShowGridLines = Tools.Inst.showGridLines;
            gridUser.RowDefinitions.Add(new RowDefinition());
            // For Auto rows WPF ignores the numeric part of GridLength, so the 0.5, 0.7 and 1
            // values have no effect and each row takes the height of its content.
            gridUser.RowDefinitions.Last().Height = new GridLength(0.5, GridUnitType.Auto);
            gridUser.RowDefinitions.Add(new RowDefinition());
            gridUser.RowDefinitions.Last().Height = new GridLength(0.7, GridUnitType.Auto);
            gridUser.RowDefinitions.Add(new RowDefinition());
            gridUser.RowDefinitions.Last().Height = new GridLength(0.5, GridUnitType.Auto);
            gridUser.RowDefinitions.Add(new RowDefinition());
            gridUser.RowDefinitions.Last().Height = new GridLength(0.7, GridUnitType.Auto);
            gridUser.RowDefinitions.Add(new RowDefinition());
            gridUser.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            gridUser.Background = ColorEdit.Beige;
            gridUser.Margin = new Thickness(20, 0, 10, 0);

            Grid.SetRow(gridUser, 1);
            grid_form.Children.Add(gridUser);

            // Label
            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            // The first column sizes to the caption and the star column takes the rest.
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);

            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Star);


            textblock_share_contact.Text = Tools.Inst.GetStringDB(Tools.table.language, "button_popup_button_title");
            textblock_share_contact.Margin = new Thickness(10, 10, 0, 0);
            textblock_share_contact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_0.Children.Add(textblock_share_contact);
            Grid.SetColumn(textblock_share_contact, 0);

            Grid.SetRow(grid_line_0, 0);
            gridUser.Children.Add(grid_line_0);


            //Label
            grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            // The label text box gets 1.8 of every 2.8 star units of width, about 64 percent; the
            // empty second column gets the rest.
            grid_line_1.ColumnDefinitions.Last().Width = new GridLength(1.8, GridUnitType.Star);
            grid_line_1.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_1.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);
            grid_line_1.VerticalAlignment = VerticalAlignment.Center;

           
            // Starts with the localized placeholder. The focus handlers below clear it on entry
            // and restore it when the box is left blank.
            textbox_label.Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name");
            textbox_label.Margin = new Thickness(10, 5, 0, 0);
            textbox_label.GotFocus += Text_box_firstname_GotFocus;
            textbox_label.LostFocus += Text_box_firstname_LostFocus;
            grid_line_1.Children.Add(textbox_label);
            Grid.SetColumn(textbox_label, 0);

            if (button != null) {
                textbox_label.Text = button.label;
            }
            Grid.SetRow(grid_line_1, 1);
            gridUser.Children.Add(grid_line_1);


            //Button
            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);

            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Star);

            
            textblock_share_contact_action.Text = Tools.Inst.GetStringDB(Tools.table.language, "button_panel_name_title");
            textblock_share_contact_action.Margin = new Thickness(10, 15, 0, 0);
            textblock_share_contact_action.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_2.Children.Add(textblock_share_contact_action);
            Grid.SetColumn(textblock_share_contact_action, 0);

            Grid.SetRow(grid_line_2, 2);
            gridUser.Children.Add(grid_line_2);


            // Four columns: the action combo (auto), a 0.05-star gap, the recipient combo (auto)
            // and a 1-star filler. The gap therefore gets 0.05/1.05 of the leftover width, under 5
            // percent.
            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition()); // ComboBox action
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(0.05, GridUnitType.Star);

            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            grid_line_3.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_3.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            combobox_action.ItemsSource = list_action;

            List<ComboBoxItem> items = new();
            // Placeholder at index 0, tagged NoAction, which shifts every list_action entry by
            // one. The index-based switches in the selection handler, the save handler and Show
            // all depend on this offset.
            ComboBoxItem cbi = new() { Content = Tools.Inst.GetStringDB(Tools.table.language, "button_panel_choice_title"), Tag = "NoAction", FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, FontSize = 12, };
            items.Add(cbi);
            // Requires list_action_tag to have at least as many entries as list_action; a shorter
            // tag list would throw here.
            for (int i = 0; i < list_action.Count; i++) {
                ComboBoxItem nli = new() { FontSize = 12, Content = list_action[i], Tag = list_action_tag[i], VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, };
                items.Add(nli);
            }
            // Replaces the string list set above with the ComboBoxItems, so the selected item is
            // always a ComboBoxItem whose Tag the save handler reads.
            combobox_action.ItemsSource = items.ToArray();
            // Wired after ItemsSource is set. From here on, every SelectedIndex assignment (in
            // Show, Cancel and Clear) refills or hides the recipient list.
            combobox_action.SelectionChanged += Combobox_action_SelectionChanged;
            combobox_action.Style = (Style)Application.Current.Resources["ComboBoxStyleWhite"];

            combobox_action.Margin = new Thickness(10, 5, 0, 0);
            grid_line_3.Children.Add(combobox_action);
            Grid.SetColumn(combobox_action, 0);

            // The recipient combo has no items until an action that needs one is chosen; its
            // content is built in Combobox_action_SelectionChanged.
            grid_line_3.Children.Add(combobox_recipient);
            Grid.SetColumn(combobox_recipient, 2);

            Grid.SetRow(grid_line_3, 3);
            gridUser.Children.Add(grid_line_3);

            // Message d'erreur
            textblock_error.Foreground = ColorEdit.Red;
            textblock_error.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textblock_error.Margin = new Thickness(10, 5, 10, 10);
            textblock_error.HorizontalAlignment = HorizontalAlignment.Center;
            textblock_error.Visibility = Visibility.Hidden;
            textblock_error.TextWrapping = TextWrapping.Wrap;
            // The error text shares row 3 with grid_line_3, centered over it, and starts hidden;
            // SetErrorMessage toggles it.
            Grid.SetRow(textblock_error, 3);
            gridUser.Children.Add(textblock_error);

            // Buttons
            stackpanel_button.HorizontalAlignment = HorizontalAlignment.Right;
            stackpanel_button.Orientation = Orientation.Horizontal;
            stackpanel_button.Background = ColorEdit.Anthracite;
            stackpanel_button.Margin = new Thickness(10, 20, 10, 0);

            stackpanel_button.Background = ColorEdit.Beige;
            
            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, "cancel");
            buttonCancel.Width = 103;
            buttonCancel.Click += ButtonCancel_Click;
            buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = ColorEdit.Red;
            buttonCancel.Cursor = Cursors.Hand;
            buttonCancel.FontWeight = FontWeights.Medium;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            stackpanel_button.Children.Add(buttonCancel);

            buttonOK.Content = Tools.Inst.GetStringDB(Tools.table.language, "title_save");
            buttonOK.Foreground = Brushes.White;
            buttonOK.Background = ColorEdit.Primary;
            buttonOK.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonOK.Width = 120;
            buttonOK.FontWeight = FontWeights.Medium;
            buttonOK.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonOK.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonOK.Cursor = Cursors.Hand;
            buttonOK.Click += ButtonOK_Click;
            buttonOK.MouseEnter += ButtonOK_MouseEnter;
            buttonOK.MouseLeave += ButtonOK_MouseLeave;
            stackpanel_button.Children.Add(buttonOK);
            gridUser.Children.Add(stackpanel_button);
            // Row 4, the last row of gridUser, holds the Cancel and Save buttons aligned right.
            Grid.SetRow(stackpanel_button, 4);

            GridData.Children.Add(grid_form);
            GridData.Background = new SolidColorBrush(Colors.Transparent);

            // GridBackground comes from the base popup; spanning it 4 columns by 3 rows makes it
            // cover the base layout behind the content.
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);

            Resize();
        }


        /// <summary>
        /// Refills the recipient list for the newly chosen action. It first hides the list and
        /// resets its selection, so index 0 (the placeholder) and index 1 ("Ne rien faire") leave
        /// it collapsed. Every other branch adds a bold, untagged header at index 0 and then one
        /// item per line, tagged with line_id_select or an empty string. The header's null Tag is
        /// what the save handler's validation detects.
        /// </summary>
        private void Combobox_action_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            combobox_recipient.Visibility = Visibility.Collapsed;
            combobox_recipient.SelectedIndex = 0;
            try {
                int index = ((ComboBox)sender).SelectedIndex;

                switch (index) {
                    case 0: // do nothing
                        break;
                    case 2: // Supervision
                        combobox_recipient.Visibility = Visibility.Visible;
                        // Index 2 lists user lines from GetAdministratedLinesUserInfo, each shown
                        // as the trimmed "firstname lastname".
                        List<PhoneInfo> administratedlines = Tools.Inst.WindowsApi.GetAdministratedLinesUserInfo().ToList();
                        List<ComboBoxItem> items = new();
                        items.Add(new ComboBoxItem() { Content = Tools.Inst.GetStringDB(Tools.table.language, "recipient_user"), FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left });
                        foreach (var line in administratedlines) {
                            // A line with a blank line_id_select gets Tag "" rather than null, so
                            // it passes the save validation and produces params with no line id,
                            // such as "0I".
                            items.Add(new ComboBoxItem() { Content = (line.firstname + " " + line.lastname).Trim(), Tag = !string.IsNullOrWhiteSpace(line.line_id_select) ? line.line_id_select : "", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, FontSize = 12 });
                        }
                        combobox_recipient.ItemsSource = items.ToArray();
                        combobox_recipient.SelectedIndex = 0;

                        break;
                    case 3: // Supervision Groupe
                        combobox_recipient.Visibility = Visibility.Visible;
                        // Index 3 lists group lines, with the same item layout as the user case.
                        List<PhoneInfo> adminstatedlinesgroup = Tools.Inst.WindowsApi.GetAdministratedLinesGroupInfo().ToList();
                        List<ComboBoxItem> items2 = new();
                        items2.Add(new ComboBoxItem() { Content = Tools.Inst.GetStringDB(Tools.table.language, "recipient_group"), FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left });
                        foreach (var line in adminstatedlinesgroup) {
                            items2.Add(new ComboBoxItem() { Content = (line.firstname + " " + line.lastname).Trim(), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Tag = !string.IsNullOrWhiteSpace(line.line_id_select) ? line.line_id_select : "", FontSize = 12 });
                        }
                        combobox_recipient.ItemsSource = items2.ToArray();
                        combobox_recipient.SelectedIndex = 0;
                        break;
                    case 4: // Interception Ring
                        combobox_recipient.Visibility = Visibility.Visible;
                        // Index 4 lists queue lines filtered to the Ring function.
                        List<PhoneInfo> adminstatedlinesring = Tools.Inst.WindowsApi.GetQueueLinesRingInfo().Where(p => p.function == PhoneInfo.eFunction.Ring).ToList();
                        List<ComboBoxItem> items3 = new();
                        items3.Add(new ComboBoxItem() { Content = Tools.Inst.GetStringDB(Tools.table.language, "recipient_ring"), FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left });
                        foreach (var line in adminstatedlinesring) {
                            items3.Add(new ComboBoxItem() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Content = (line.firstname + " " + line.lastname).Trim(), Tag = !string.IsNullOrWhiteSpace(line.line_id_select) ? line.line_id_select : "", });
                        }
                        combobox_recipient.ItemsSource = items3.ToArray();
                        combobox_recipient.SelectedIndex = 0;
                        break;
                    case 5: // Interception Groupe
                    case 6: // Interception & Transfert Groupe
                    case 7: // Transfert Groupe
                        combobox_recipient.Visibility = Visibility.Visible;
                        // Indices 5 to 7 share one list of queue lines filtered to Park; they
                        // differ only in the params prefix written on save.
                        List<PhoneInfo> adminstatedlines = Tools.Inst.WindowsApi.GetQueueLinesParkInfo().Where(p => p.function == PhoneInfo.eFunction.Park).ToList();
                        List<ComboBoxItem> items4 = new();
                        items4.Add(new ComboBoxItem() { Content = Tools.Inst.GetStringDB(Tools.table.language, "recipient_park"), FontWeight = FontWeights.Medium, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left });
                        foreach (var line in adminstatedlines) {
                            items4.Add(new ComboBoxItem() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Content = (line.firstname + " " + line.lastname).Trim(), Tag = !string.IsNullOrWhiteSpace(line.line_id_select) ? line.line_id_select : "", });
                        }
                        combobox_recipient.ItemsSource = items4.ToArray();
                        combobox_recipient.SelectedIndex = 0;
                        break;
                }
            } catch (Exception ex) {
                // A failing lookup is only logged; the recipient combo has already been made
                // visible and keeps its previous items.
                Message.Error("(EditButtonPopUp:Combobox_action_SelectionChanged)", ex);
            }
        }

        /// <summary>
        /// Hover feedback: leaving restores the solid red, and entering (below) switches to the
        /// transparent red.
        /// </summary>
        private void ButtonCancel_MouseLeave(object sender, MouseEventArgs e) {
            buttonCancel.Background = ColorEdit.Red;
        }


        private void ButtonCancel_MouseEnter(object sender, MouseEventArgs e) {
            buttonCancel.Background = ColorEdit.RedTransparent;
        }

        /// <summary>
        /// The same hover feedback for the Save button, using the primary colour.
        /// </summary>
        private void ButtonOK_MouseLeave(object sender, MouseEventArgs e) {
            buttonOK.Background = ColorEdit.Primary;
        }


        private void ButtonOK_MouseEnter(object sender, MouseEventArgs e) {
            buttonOK.Background = ColorEdit.PrimaryTransparent;
        }

        /// <summary>
        /// Placeholder handling for the label box: if it gains focus still showing the localized
        /// "edit_buttons_name" text, the box is emptied and switched to black so the user starts
        /// from nothing.
        /// </summary>
        private void Text_box_firstname_GotFocus(object sender, RoutedEventArgs e) {
            if (((System.Windows.Controls.TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name")) {
                ((System.Windows.Controls.TextBox)sender).Foreground = ColorEdit.Black;
                ((System.Windows.Controls.TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// If focus leaves with only whitespace, the placeholder comes back in anthracite. The save
        /// handler compares against the same localized string and stores an empty label in that
        /// case.
        /// </summary>
        private void Text_box_firstname_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(((System.Windows.Controls.TextBox)sender).Text)) {
                ((System.Windows.Controls.TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name");
                ((System.Windows.Controls.TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// The same placeholder pattern for a box whose placeholder is the localized
        /// "edit_buttons_number" text.
        /// </summary>
        private void Text_box_lastname_GotFocus(object sender, RoutedEventArgs e) {
            if (((System.Windows.Controls.TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_number")) {
                ((System.Windows.Controls.TextBox)sender).Foreground = ColorEdit.Black;
                ((System.Windows.Controls.TextBox)sender).Text = "";
            }
        }

        private void Text_box_lastname_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(((System.Windows.Controls.TextBox)sender).Text)) {
                ((System.Windows.Controls.TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_number");
                ((System.Windows.Controls.TextBox)sender).Foreground = ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Scales the 600 by 350 content area and both font sizes by the current zoom; with a zoom
        /// of 1.5 the content becomes 900 wide and 525 high. It also makes the error block visible,
        /// which Show undoes through SetErrorMessage with false.
        /// </summary>
        public void Resize() {
            GridContent.Height = 350 * Tools.Inst.GetZoom();
            GridContent.Width = 600 * Tools.Inst.GetZoom();
            textblock_error.Visibility = Visibility.Visible;
            textblock_error.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();
            textblock_add_contact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }


        /// <summary>
        /// Restores the placeholder and hides the popup, then resets the action to index 0, which
        /// collapses the recipient list through the selection handler. Button and oldbutton keep
        /// their values until the next Show.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            textbox_label.Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name");
            textbox_label.Foreground = ColorEdit.Anthracite;
            Hide();
            combobox_action.SelectedIndex = 0;
        }

        /// <summary>
        /// The single place that sets both the error text and its visibility; Hidden still reserves
        /// the layout space.
        /// </summary>
        private void SetErrorMessage(string p_msg, bool p_visible) {
            textblock_error.Text = p_msg;
            textblock_error.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Saves the form into the edited button, in this order: validation, unsubscribing the old
        /// topic while oldbutton's params are still intact, encoding, call-info requests,
        /// registration through AddSupervisionApi, subscribing the new topic, and finally hiding. A
        /// failure at any step leaves the popup open with the error text, and steps already done,
        /// such as the unsubscribe, are not undone.
        /// </summary>
        private async void ButtonOK_Click(object sender, EventArgs e) {
            try {
                SetErrorMessage(string.Empty, false);
                // Actions from index 2 onward need a recipient with a Tag; both the untagged
                // header at index 0 and a missing selection fail here.
                if (combobox_action.SelectedIndex >= 2 && (combobox_recipient.SelectedItem as ComboBoxItem)?.Tag == null) {
                    SetErrorMessage("Veuillez choisir un destinataire", true);
                    return;
                }
                if (button == null) {
                    button = new jalnorel.WebServices.SupervisionData();
                }

                if (oldbutton != null && !string.IsNullOrWhiteSpace(oldbutton.GetParams())) {
                    // The topic is "/" + server + "/event/" + the line id formatted from the
                    // params. It is built the same way as the subscription below, so the
                    // unsubscribe matches the earlier subscribe.
                    string sub = $"/{Tools.Inst.WindowsApi.Mqtt.WindowsApi.ServerJalnorel}/event/#lineid#".Replace("#lineid#", Tools.Inst.FormatButtonLineId(oldbutton.GetParams()));
                    Message.Debug($"(MqttJalnorel::Connect) UnSubscribing buttons topic [{sub}]");
                    var sub_opts = new MQTTnet.MqttClientUnsubscribeOptions() { TopicFilters = new List<string>() { sub } };
                    await Tools.Inst.WindowsApi.Mqtt.MqttClient.UnsubscribeAsync(sub_opts);
                }

                // A label that still equals the placeholder after trimming is stored as empty;
                // otherwise the untrimmed text is stored.
                button.label = !textbox_label.Text.Trim().Equals(Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name")) ? textbox_label.Text.ToString() : "";
                button.function = ((ComboBoxItem)combobox_action.SelectedItem).Tag.ToString();

                // Defaults to the MQTT client's own line id. It is replaced by the recipient's Tag
                // whenever the recipient combo has a selection, even when that combo is collapsed.
                string line_id = Tools.Inst.WindowsApi.Mqtt.LineId;
                if (combobox_recipient.SelectedIndex >= 0) {
                    line_id = (string)((ComboBoxItem)combobox_recipient.SelectedItem).Tag;
                }

                // Encodes the action as a prefix followed by the recipient line id. With line_id
                // "1234", index 2 gives "0I1234", index 3 gives "0M1234" and index 5 gives
                // "1;1;0;1234". Show decodes these same prefixes, so both switches must change
                // together.
                switch (combobox_action.SelectedIndex) {
                    case 0: // Do nothing
                    case 1: // Do nothing
                        button.@params = "";
                        break;
                    case 2: // Supervision User
                        button.@params = "0I" + line_id;
                        break;
                    case 3: // Supervision Group
                        button.@params = "0M" + line_id;
                        break;
                    case 4: // Interception Ring
                        button.@params = "1;0;0;" + line_id;
                        break;
                    case 5: // Interception Park
                        button.@params = "1;1;0;" + line_id;
                        break;
                    case 6: // Interception & Transfert Park
                        button.@params = "1;1;1;" + line_id;
                        break;
                    case 7: // Transfert Park
                        button.@params = "0;0;1;" + line_id;
                        break;
                }

                // The length check skips params that are only a short prefix: "0I" with an empty
                // line id has length 2 and is skipped, while "1;0;0;" with an empty id has length
                // 6 and still passes.
                if (!string.IsNullOrWhiteSpace(button.GetParams()) && button.GetParams().Length > 3) {
                    string id_new = ParkEntry.GetLineId(button);
                    if (!string.IsNullOrWhiteSpace(id_new)) {
                        switch (button.GetFunction()) {
                            case "Supervision":
                                // Call-info requests run on background threads, which do not keep
                                // the process alive at shutdown, and the handler goes on without
                                // waiting for them.
                                new Thread(() => {
                                    Thread.CurrentThread.IsBackground = true;
                                    Tools.Inst.WindowsApi.Mqtt.RcGetCallInfoAsync(id_new);
                                }).Start();
                                break;
                            case "SupWaitQ":
                                // Queue actions pass the recipient line_id, not id_new, to both
                                // the external id lookup and the call-info request; id_new only
                                // has to be non-blank to reach this point.
                                Tools.Inst.WindowsApi.GetExternalId(line_id);
                                new Thread(() => {
                                    Thread.CurrentThread.IsBackground = true;
                                    Tools.Inst.WindowsApi.Mqtt.RcGetCallInfoAsync(line_id);
                                }).Start();
                                break;
                        }
                    }
                }

                // Registration happens before the new subscription, so a subscribe failure reports
                // an error even though the button is already registered.
                Tools.Inst.AddSupervisionApi(button);

                if (!string.IsNullOrWhiteSpace(button.GetParams())) {
                    string sub = $"/{Tools.Inst.WindowsApi.Mqtt.WindowsApi.ServerJalnorel}/event/#lineid#".Replace("#lineid#", Tools.Inst.FormatButtonLineId(button.GetParams()));
                    Message.Debug($"(MqttJalnorel::Connect) Subscribing buttons topic [{sub}]");
                    // Subscribes with at-least-once QoS to the topic derived from the new params.
                    // Empty params (actions 0 and 1) lead to no subscription.
                    await Tools.Inst.WindowsApi.Mqtt.MqttClient.SubscribeAsync(new MQTTnet.MqttTopicFilterBuilder().WithTopic(sub).WithAtLeastOnceQoS().Build());
                }

                supervision.Focus();
                Hide();
            } catch (jalnorel.WindowMessage ex) {
                // Exceptions of the WindowMessage type are treated as server errors with their own
                // message text; any other exception gets the generic failure text.
                Message.Error($"(EditButtonPopUp::ButtonOK_Click) JMCMS exception occurend when adding contact : ", ex);
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + ex.Message, true);
            } catch (Exception ex) {
                SetErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                Message.Error($"(EditButtonPopUp::ButtonOK_Click) failed to add contact : ", ex);
            }
        }

        /// <summary>
        /// Clear the form.
        /// </summary>
        public void Clear() {
            // Empties the label without restoring the placeholder, then resets the action, which
            // collapses the recipient list.
            textbox_label.Text = string.Empty;
            combobox_action.SelectedIndex = 0;
        }

        /// <summary>
        /// Affiche la popup.
        /// </summary>
        /// <param name="_button">Le bouton à éditer.</param>
        public void Show(jalnorel.WebServices.SupervisionData _button) {
            // Resets the form and loads the given button, which may be null when a new button is
            // being created.
            SetErrorMessage("", false);
            button = _button;
            oldbutton = _button;

            textbox_label.Text = "";

            // Resetting to 0 first makes the later SelectedIndex assignment a real change, so
            // SelectionChanged fires and fills the recipient list before it is searched.
            combobox_action.SelectedIndex = 0;

            combobox_recipient.Visibility = Visibility.Collapsed;
            combobox_recipient.Style = (Style)Application.Current.Resources["ComboBoxStyleWhite"];

            if (button != null) {
                // An empty label shows the placeholder in anthracite; otherwise the label is shown
                // in the primary colour.
                textbox_label.Text = button.label != "" ? button.label : Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name");
                textbox_label.Foreground = button.label != "" ? ColorEdit.Primary : ColorEdit.Anthracite;

                string parameters = button.GetParams();
                // Only buttons with params are decoded; without them the action stays at index 0.
                if (!string.IsNullOrWhiteSpace(parameters)) {
                    // Reverses the save encoding: the function picks the group of actions and the
                    // params prefix picks the action index. Setting the index fills
                    // combobox_recipient synchronously, and then the item whose Tag equals the
                    // rest of params after the prefix is selected; "0I1234" gives index 2 and Tag
                    // "1234". An id that is not found falls back to the header at index 0, which
                    // the save validation rejects.
                    switch (button.function) {
                        case "NoAction":
                            combobox_action.SelectedIndex = 0;
                            break;
                        case "Supervision":
                            if (parameters.StartsWith("0I")) {
                                combobox_action.SelectedIndex = 2;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().FirstOrDefault(e => e.Tag != null && e.Tag.ToString().Equals(parameters["0I".Length..]));
                                if (item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            } else if (parameters.StartsWith("0M")) {
                                combobox_action.SelectedIndex = 3;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().FirstOrDefault(e => e.Tag != null && e.Tag.ToString().Equals(parameters["0M".Length..]));
                                if (item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            }
                            break;
                        // Queue actions are decoded from their six-character prefixes; a params
                        // value whose prefix is not listed leaves the action at index 0.
                        case "SupWaitQ":
                            if (parameters.StartsWith("1;0;0;")) {
                                combobox_action.SelectedIndex = 4;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().FirstOrDefault(e => e.Tag != null && e.Tag.ToString().Equals(parameters["1;0;0;".Length..]));
                                if(item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            } else if (parameters.StartsWith("1;1;0;")) {
                                combobox_action.SelectedIndex = 5;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().FirstOrDefault(e => e.Tag != null && e.Tag.ToString().Equals(parameters["1;1;0;".Length..]));
                                if (item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            } else if (parameters.StartsWith("1;1;1;")) {
                                combobox_action.SelectedIndex = 6;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().FirstOrDefault(e => e.Tag != null && e.Tag.ToString().Equals(parameters["1;1;1;".Length..]));
                                if (item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            } else if (parameters.StartsWith("0;0;1;")) {
                                combobox_action.SelectedIndex = 7;
                                ComboBoxItem item = combobox_recipient.Items.Cast<ComboBoxItem>().Where(e => e.Tag != null && e.Tag.ToString().Equals(parameters["0;0;1;".Length..])).FirstOrDefault();
                                if (item != null) {
                                    combobox_recipient.SelectedItem = item;
                                } else {
                                    combobox_recipient.SelectedIndex = 0;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }else{
                textbox_label.Text = Tools.Inst.GetStringDB(Tools.table.language, "edit_buttons_name");
                textbox_label.Foreground = ColorEdit.Anthracite;
            }

            // GridBackground belongs to the base popup and is made visible only when the popup
            // goes from hidden to shown; IsShow marks the popup as open for the next call.
            if (!IsShow) {
                GridBackground.Visibility = Visibility.Visible;
            }

            IsShow = true;
        }
    }
}
