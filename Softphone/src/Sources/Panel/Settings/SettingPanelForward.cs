/*
 * Builds the call-forwarding settings page as a WPF control tree with three sections: all incoming
 * calls, busy and no response. It loads the current forwarding rules from the web services into
 * those controls and sends the user's choices back. SetForwardView creates every control once into
 * GridContent and wires the handlers. Focus hides the error label and calls SetComboBoxValue,
 * which maps each section's server destination type onto a radio button, a combo box index and the
 * number or timeout boxes. BtnSave_Click rebuilds forwardEntity from the controls and sends one
 * PatchForward per section. The three item lists are mutable fields shared by loading, saving and
 * the drop-down handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using jalnorel;
using Newtonsoft.Json.Linq;
using Softphone.Sources.UI.Elements;
using softphone;
using static softphone.Tools.table;

namespace Softphone.Sources.Panel.Settings
{
    /// <summary>
    /// Holds every control of the forwarding page as a field, so that loading (SetComboBoxValue)
    /// and saving (BtnSave_Click) can read and write the same instances that SetForwardView
    /// created.
    /// </summary>
    internal class SettingPanelForward
    {
        /// <summary>
        /// Backing field for GridContent, the outermost grid that hosts the scroll viewer.
        /// SetForwardView replaces it with a new grid each time it runs.
        /// </summary>
        private Grid _gridContent;
        private Grid grid_control_container;
        private Border rectangleTitle;
        private TextBlock textBlockTitle;
        private Grid grid_forward;
        private Grid gridAllCall;
        private TextBlock textBlockAllCall;
        private RadioButton radioButtonAllCallForwardTo;
        /// <summary>
        /// Destination picker for the all-calls section. Its items come from
        /// listComboAllIncomingCall, so its SelectedIndex values only make sense against that
        /// list's current contents.
        /// </summary>
        private softphone.UIElementEdit.ComboBoxEdit comboBoxAllIncomingCall;
        private RadioButton radioButtonAllCallReject;
        /// <summary>
        /// Label placed in the same grid cell as the number box. SetComboBoxValue and the selection
        /// handler keep it collapsed.
        /// </summary>
        private TextBlock textBlockNameAllIncomingCall;
        /// <summary>
        /// Number entry for the all-calls forward. Until the user types, it shows the localized
        /// placeholder text, which the focus handlers swap in and out.
        /// </summary>
        private softphone.UIElementEdit.TextBoxEdit textBoxNumberAllIncomingCall;
        private Separator separatorAllCall;
        /// <summary>
        /// Same List instance that is given to comboBoxAllIncomingCall as ItemsSource. Its layout
        /// is an optional mobile entry at index 0, then my_phone, mevo and number, and an optional
        /// "other" entry at the end.
        /// </summary>
        private List<string> listComboAllIncomingCall;
        private Grid gridBusy;
        private TextBlock textBlockBusy;
        private RadioButton radioButtonBusyForwardTo;
        private softphone.UIElementEdit.ComboBoxEdit comboBoxBusy;
        private RadioButton radioButtonBusyDoNothing;
        private softphone.UIElementEdit.TextBoxEdit textBoxNumberBusy;
        private Separator separatorBusy;
        /// <summary>
        /// Item source of comboBoxBusy: an optional mobile entry at index 0, then mevo and number,
        /// and an optional "other" entry at the end. It has no my_phone entry, unlike the all-calls
        /// list.
        /// </summary>
        private List<string> listComboBusy;
        private Grid gridNoResponse;
        private TextBlock textBlockNoResponse;
        private RadioButton radioButtonNoResponseForwardTo;
        private softphone.UIElementEdit.ComboBoxEdit comboBoxNoResponse;
        private RadioButton radioButtonNoResponseDoNothing;
        /// <summary>
        /// Timeout for the no-response forward, in the unit the server uses. It has no digit
        /// filter, so BtnSave_Click parses it with int.Parse, and a non-numeric value ends in the
        /// generic save-failure popup.
        /// </summary>
        private softphone.UIElementEdit.TextBoxEdit textBoxNoResponseTimeout;
        private TextBlock textBlockNoResponseTimeout;
        private softphone.UIElementEdit.TextBoxEdit textBoxNoResponseNumber;
        /// <summary>
        /// Item source of comboBoxNoResponse, with the same layout as listComboBusy: optional
        /// mobile first, mevo, number, optional "other" last.
        /// </summary>
        private List<string> listComboNoResponse;
        /// <summary>
        /// Red error line shown in the page's third row, next to the save button. Focus clears and
        /// collapses it before reloading.
        /// </summary>
        private TextBlock labelErrorForward;
        private Button buttonSave;
        private TextBlock textVersion;
        /// <summary>
        /// One flag shared by all three combo boxes. A DropDownOpened handler sets it when it
        /// removed the "other" entry from its list, and the next DropDownClosed handler re-appends
        /// "other" to its own list and resets the flag.
        /// </summary>
        private bool otherActivated;
        public Grid GridContent { get => _gridContent; set => _gridContent = value; }
        /// <summary>
        /// Logger wrapper built on log4net. Its logger is keyed to typeof(SettingPanel), so these
        /// entries appear under that class's logger name.
        /// </summary>
        private readonly WindowMessage Message = new WindowMessage(LogManager.GetLogger(typeof(SettingPanel)));
        /// <summary>
        /// Forward rules last fetched by SetComboBoxValue. BtnSave_Click replaces it with a new
        /// entity built from the controls before sending.
        /// </summary>
        private jalnorel.WebServices.ForwardEntity forwardEntity = new jalnorel.WebServices.ForwardEntity();

        /// <summary>
        /// Builds the controls only. No server data is loaded until Focus (or SetComboBoxValue) is
        /// called.
        /// </summary>
        public SettingPanelForward()
        {
            SetForwardView();
        }

        /// <summary>
        /// Creates the whole control tree and wires every event handler. Calling it again, as
        /// Refresh does, replaces GridContent, all control fields and the three item lists with
        /// fresh instances that hold no loaded values.
        /// </summary>
        private void SetForwardView()
        {
            GridContent = new Grid();
            grid_control_container = new Grid();
            // The scroll viewer wraps the container, so on small windows the three sections and
            // the save row scroll together instead of being clipped.
            ScrollViewer scrollviewer = new ScrollViewer() { Content = grid_control_container };
            GridContent.Children.Add(scrollviewer);
            Grid.SetColumn(scrollviewer, 0);

            //Set lignes
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            // Four container rows: a 35-pixel title bar, the forward sections taking the remaining
            // space in proportion 1, the error and save row at 0.13, and a bottom row at 0.2.
            grid_control_container.RowDefinitions.Last().Height = new GridLength(35, GridUnitType.Pixel);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Star);
            grid_control_container.RowDefinitions.Add(new RowDefinition());
            grid_control_container.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);
            grid_control_container.Margin = new Thickness(30, 30, 30, 30);
            // Grid lines are drawn only when the shared Tools setting asks for them, which makes
            // the cell layout visible while laying out.
            grid_control_container.ShowGridLines = Tools.Inst.showGridLines;

            //Title
            rectangleTitle = new Sources.UI.Elements.BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Primary, softphone.UIElementEdit.ColorEdit.Primary, new CornerRadius(3), 1);
            textBlockTitle = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_title"),
                Margin = new Thickness(20, 0, 5, 0),
                FontSize = 18,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Regular,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(grid_control_container, 0);
            Grid.SetRow(rectangleTitle, 0);
            rectangleTitle.Child = textBlockTitle;
            grid_control_container.Children.Add(rectangleTitle);

            //grid forward
            grid_forward = new Grid();
            grid_forward.RowDefinitions.Add(new RowDefinition());
            // With GridUnitType.Auto the numeric value has no effect, so all six rows of
            // grid_forward size to their content. The rows alternate between a section title (0,
            // 2, 4) and its options grid (1, 3, 5).
            grid_forward.RowDefinitions.Last().Height = new GridLength(0.3, GridUnitType.Auto);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(0.3, GridUnitType.Auto);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(0.3, GridUnitType.Auto);
            grid_forward.RowDefinitions.Add(new RowDefinition());
            grid_forward.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);

            // The three sections sit in the star-sized second row of the container, below the
            // title bar.
            grid_control_container.Children.Add(grid_forward);
            Grid.SetRow(grid_forward, 1);

            //-------------------------------------//
            //             ALL CALLS               //
            //-------------------------------------//

            textBlockAllCall = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_all_incoming_call"),
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                FontWeight = FontWeights.Medium,
                Margin = new Thickness(20, 20, 0, 20)
            };

            // Row 0 of grid_forward holds the all-calls title. The options grid for that section
            // goes in row 1.
            Grid.SetRow(textBlockAllCall, 0);
            grid_forward.Children.Add(textBlockAllCall);

            // Two rows: forward-to with its combo box and number box in row 0, and reject in row
            // 1. Columns hold the radio button, the combo box and the number or name cell.
            gridAllCall = new Grid() { ShowGridLines = Tools.Inst.showGridLines };
            gridAllCall.RowDefinitions.Add(new RowDefinition());
            gridAllCall.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridAllCall.RowDefinitions.Add(new RowDefinition());
            gridAllCall.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            // As with the rows, an Auto width ignores its value, so the first two columns size to
            // their content and only the third column uses star sizing.
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(190, GridUnitType.Auto);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Auto);
            gridAllCall.ColumnDefinitions.Add(new ColumnDefinition());
            gridAllCall.ColumnDefinitions.Last().Width = new GridLength(0.2, GridUnitType.Star);
            gridAllCall.Margin = new Thickness(20, 0, 20, 20);
            gridAllCall.HorizontalAlignment = HorizontalAlignment.Left;

            grid_forward.Children.Add(gridAllCall);
            Grid.SetRow(gridAllCall, 1);

            //all calls forward to
            TextBlock textblock_1 = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_forward_to"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = (FontFamily)Application.Current.Resources["Montserrat"],
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };

            radioButtonAllCallForwardTo = new RadioButton()
            {
                MinWidth = 125,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Content = textblock_1,
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size"),
                Foreground = softphone.UIElementEdit.ColorEdit.Primary
            };
            // The Checked and Unchecked handlers only switch the font weight, so the selected
            // option of the pair is shown in medium weight.
            radioButtonAllCallForwardTo.Checked += new RoutedEventHandler(RadioButtonAllCallForwardTo_Checked);
            radioButtonAllCallForwardTo.Unchecked += RadioButtonAllCallForwardTo_Unchecked;
            Grid.SetRow(radioButtonAllCallForwardTo, 0);
            Grid.SetColumn(radioButtonAllCallForwardTo, 0);

            gridAllCall.Children.Add(radioButtonAllCallForwardTo);

            // Item order matters: SetComboBoxValue converts server destination types to indexes
            // that assume my_phone, mevo and number in this order, with a mobile entry possibly
            // inserted in front.
            List<string> listeAllIncomingCall = new List<string>() { Tools.Inst.GetStringDB(language, "setting_forward_combobox_my_phone"), Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo"), Tools.Inst.GetStringDB(language, "setting_forward_combobox_number") };

            // The field and the ItemsSource are one object, so Insert, Add and RemoveAt on the
            // field change what the combo box offers.
            listComboAllIncomingCall = listeAllIncomingCall;

            comboBoxAllIncomingCall = new softphone.UIElementEdit.ComboBoxEdit()
            {
                ItemsSource = listComboAllIncomingCall,
                Margin = new Thickness(5, 0, 0, 0)
            };

            // The opened and closed handlers take "other" out of the list while the drop-down is
            // open and put it back afterwards, so the user cannot pick it directly.
            comboBoxAllIncomingCall.DropDownOpened += ComboBoxAllIncomingCall_DropDownOpened;
            comboBoxAllIncomingCall.DropDownClosed += ComboBoxAllIncomingCall_DropDownClosed;
            comboBoxAllIncomingCall.SelectionChanged += new SelectionChangedEventHandler(Combo_allIncomingCall_SelectionChanged);
            Grid.SetRow(comboBoxAllIncomingCall, 0);
            Grid.SetColumn(comboBoxAllIncomingCall, 1);

            gridAllCall.Children.Add(comboBoxAllIncomingCall);

            // Starts collapsed. Both the load path and the selection handler keep it collapsed,
            // and it shares column 2 with the number box.
            textBlockNameAllIncomingCall = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "name") + " ",
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size"),
                Foreground = softphone.UIElementEdit.ColorEdit.Primary,
                Visibility = Visibility.Collapsed,
                FontWeight = FontWeights.Medium,
                Margin = new Thickness(5, 0, 0, 0)
            };

            Grid.SetRow(textBlockNameAllIncomingCall, 0);
            Grid.SetColumn(textBlockNameAllIncomingCall, 2);

            gridAllCall.Children.Add(textBlockNameAllIncomingCall);

            // Both focus handlers treat the localized placeholder as the empty state: focusing
            // clears it, and leaving the box blank restores it.
            textBoxNumberAllIncomingCall = new softphone.UIElementEdit.TextBoxEdit();
            textBoxNumberAllIncomingCall.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            textBoxNumberAllIncomingCall.LostFocus += new RoutedEventHandler(TextBox_LostFocus);
            // Hidden keeps the box's space in the layout. The selection handler switches it to
            // Visible or Collapsed once a destination is chosen.
            textBoxNumberAllIncomingCall.Visibility = Visibility.Hidden;
            textBoxNumberAllIncomingCall.MinWidth = 135;
            textBoxNumberAllIncomingCall.Text = Tools.Inst.GetStringDB(language, "setting_forward_textbox_number");
            textBoxNumberAllIncomingCall.Background = softphone.UIElementEdit.ColorEdit.Beige;
            textBoxNumberAllIncomingCall.Margin = new Thickness(5, 0, 0, 0);
            textBoxNumberAllIncomingCall.Foreground = softphone.UIElementEdit.ColorEdit.Black;
            // Filters keystrokes so that only text which parses as an integer is accepted. The
            // placeholder is set in code, so the filter does not apply to it.
            textBoxNumberAllIncomingCall.PreviewTextInput += textbox_PreviewTextInput;
            Grid.SetRow(textBoxNumberAllIncomingCall, 0);
            Grid.SetColumn(textBoxNumberAllIncomingCall, 2);

            gridAllCall.Children.Add(textBoxNumberAllIncomingCall);

            //reject call result
            radioButtonAllCallReject = new RadioButton()
            {
                FontSize = 18,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            radioButtonAllCallReject.Checked += new RoutedEventHandler(RadioButtonAllCallReject_Checked);
            radioButtonAllCallReject.Unchecked += RadioButtonAllCallReject_Unchecked;

            TextBlock textblock = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_reject_call"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };

            radioButtonAllCallReject.MinWidth = 125;
            radioButtonAllCallReject.Content = textblock;
            radioButtonAllCallReject.Foreground = softphone.UIElementEdit.ColorEdit.Primary;
            // This database-driven font size replaces the 18 given in the initializer above.
            radioButtonAllCallReject.FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size");

            Grid.SetRow(radioButtonAllCallReject, 1);
            Grid.SetColumn(radioButtonAllCallReject, 0);

            gridAllCall.Children.Add(radioButtonAllCallReject);

            // Bottom-aligned in the same row as gridAllCall, so it draws a line under the
            // all-calls options.
            separatorAllCall = new Separator()
            {
                VerticalAlignment = VerticalAlignment.Bottom
            };

            Grid.SetRow(separatorAllCall, 1);
            grid_forward.Children.Add(separatorAllCall);

            //-------------------------------------//
            //               BUSY                 //
            //-------------------------------------//
            textBlockBusy = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_busy"),
                FontWeight = FontWeights.Medium,
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(20, 20, 0, 20)
            };

            Grid.SetRow(textBlockBusy, 2);
            grid_forward.Children.Add(textBlockBusy);

            // Row 0 holds do-nothing and row 1 holds forward-to. This is the reverse of the
            // all-calls section, where forward-to comes first.
            gridBusy = new Grid();
            gridBusy.ShowGridLines = Tools.Inst.showGridLines;
            gridBusy.RowDefinitions.Add(new RowDefinition());
            gridBusy.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            gridBusy.RowDefinitions.Add(new RowDefinition());
            gridBusy.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridBusy.ColumnDefinitions.Last().Width = new GridLength(190, GridUnitType.Auto);
            gridBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridBusy.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Auto);
            gridBusy.ColumnDefinitions.Add(new ColumnDefinition());
            gridBusy.ColumnDefinitions.Last().Width = new GridLength(0.2, GridUnitType.Star);
            gridBusy.Margin = new Thickness(20, 0, 20, 20);
            // The fixed height gives both rows a share of 70 pixels, so the star-sized second row
            // takes what the Auto first row leaves.
            gridBusy.Height = 70;
            gridBusy.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(gridBusy, 3);
            grid_forward.Children.Add(gridBusy);

            //forward busy
            TextBlock textBlockBusyForwardTo = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_forward_to"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 10, 0)
            };

            // Forward-to option of the busy pair. It shares gridBusy with
            // radioButtonBusyDoNothing, which makes the two mutually exclusive.
            radioButtonBusyForwardTo = new RadioButton()
            {
                MinWidth = 125,
                Content = textBlockBusyForwardTo,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size"),
                Foreground = softphone.UIElementEdit.ColorEdit.Primary
            };
            radioButtonBusyForwardTo.Checked += new RoutedEventHandler(RadioButtonBusyForwardTo_Checked);
            radioButtonBusyForwardTo.Unchecked += RadioButtonBusyForwardTo_Unchecked;
            Grid.SetRow(radioButtonBusyForwardTo, 1);
            Grid.SetColumn(radioButtonBusyForwardTo, 0);

            gridBusy.Children.Add(radioButtonBusyForwardTo);

            // The busy list starts with mevo, so the index mapping in SetComboBoxValue uses a
            // shorter type list here than for all calls.
            List<string> listeBusy = new List<string>() { Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo"), Tools.Inst.GetStringDB(language, "setting_forward_combobox_number") };

            listComboBusy = listeBusy;

            comboBoxBusy = new softphone.UIElementEdit.ComboBoxEdit()
            {
                ItemsSource = listComboBusy,
                Margin = new Thickness(5, 0, 0, 0)
            };

            comboBoxBusy.SelectionChanged += new SelectionChangedEventHandler(Combo_busyState_SelectionChanged);
            comboBoxBusy.DropDownOpened += ComboBoxBusy_DropDownOpened;
            comboBoxBusy.DropDownClosed += ComboBoxBusy_DropDownClosed;
            Grid.SetRow(comboBoxBusy, 1);
            Grid.SetColumn(comboBoxBusy, 1);

            gridBusy.Children.Add(comboBoxBusy);

            // Same placeholder and digit-only behavior as the all-calls number box. It is only
            // made visible when "number" is selected.
            textBoxNumberBusy = new softphone.UIElementEdit.TextBoxEdit();
            textBoxNumberBusy.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            textBoxNumberBusy.LostFocus += new RoutedEventHandler(TextBox_LostFocus);
            textBoxNumberBusy.Text = Tools.Inst.GetStringDB(language, "setting_forward_textbox_number");
            textBoxNumberBusy.Background = softphone.UIElementEdit.ColorEdit.Beige;
            textBoxNumberBusy.Visibility = Visibility.Hidden;
            textBoxNumberBusy.MinWidth = 135;
            textBoxNumberBusy.Margin = new Thickness(5, 0, 0, 0);
            textBoxNumberBusy.Foreground = softphone.UIElementEdit.ColorEdit.Black;
            textBoxNumberBusy.PreviewTextInput += textbox_PreviewTextInput;
            Grid.SetRow(textBoxNumberBusy, 1);
            Grid.SetColumn(textBoxNumberBusy, 2);

            gridBusy.Children.Add(textBoxNumberBusy);

            //reject call result
            radioButtonBusyDoNothing = new RadioButton();
            TextBlock busyResult = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_combobox_do_nothing"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };

            radioButtonBusyDoNothing.Content = busyResult;
            radioButtonBusyDoNothing.MinWidth = 125;
            radioButtonBusyDoNothing.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonBusyDoNothing.VerticalAlignment = VerticalAlignment.Center;
            radioButtonBusyDoNothing.FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size");
            radioButtonBusyDoNothing.Foreground = softphone.UIElementEdit.ColorEdit.Primary;
            radioButtonBusyDoNothing.Checked += new RoutedEventHandler(RadioButtonBusyDoNothing_Checked);
            radioButtonBusyDoNothing.Unchecked += RadioButtonBusyDoNothing_Unchecked;

            Grid.SetRow(radioButtonBusyDoNothing, 0);
            Grid.SetColumn(radioButtonBusyDoNothing, 0);

            gridBusy.Children.Add(radioButtonBusyDoNothing);

            // Drawn at the bottom of grid_forward row 3, under the busy options.
            separatorBusy = new Separator()
            {
                VerticalAlignment = VerticalAlignment.Bottom
            };

            Grid.SetRow(separatorBusy, 3);
            grid_forward.Children.Add(separatorBusy);

            //-------------------------------------//
            //              NO RESPONSE            //
            //-------------------------------------//
            textBlockNoResponse = new TextBlock()
            {
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = Tools.Inst.GetStringDB(language, "setting_forward_noresponse"),
                FontWeight = FontWeights.Medium,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(20, 20, 0, 20)
            };

            Grid.SetRow(textBlockNoResponse, 4);
            grid_forward.Children.Add(textBlockNoResponse);

            // Row 0 holds do-nothing, row 1 forward-to with its combo box and number box, and row
            // 2 the timeout label and box. Row 3 is defined but left empty.
            gridNoResponse = new Grid();
            gridNoResponse.ShowGridLines = Tools.Inst.showGridLines;
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Auto);
            gridNoResponse.RowDefinitions.Add(new RowDefinition());
            gridNoResponse.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(190, GridUnitType.Auto);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Auto);
            gridNoResponse.ColumnDefinitions.Add(new ColumnDefinition());
            gridNoResponse.ColumnDefinitions.Last().Width = new GridLength(0.2, GridUnitType.Star);
            gridNoResponse.Margin = new Thickness(20, 0, 20, 20);
            gridNoResponse.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(gridNoResponse, 5);
            grid_forward.Children.Add(gridNoResponse);

            //reject call result
            radioButtonNoResponseDoNothing = new RadioButton();
            TextBlock textblock_no = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_combobox_do_nothing"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };

            radioButtonNoResponseDoNothing.Content = textblock_no;
            radioButtonNoResponseDoNothing.MinWidth = 125;
            radioButtonNoResponseDoNothing.Foreground = softphone.UIElementEdit.ColorEdit.Primary;
            radioButtonNoResponseDoNothing.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonNoResponseDoNothing.FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size");
            radioButtonNoResponseDoNothing.Checked += new RoutedEventHandler(RadioButtonNoResponseDoNothing_Checked);
            radioButtonNoResponseDoNothing.Unchecked += RadioButtonNoResponseDoNothing_Unchecked;

            Grid.SetRow(radioButtonNoResponseDoNothing, 0);
            Grid.SetColumn(radioButtonNoResponseDoNothing, 0);

            gridNoResponse.Children.Add(radioButtonNoResponseDoNothing);

            //forward to
            List<string> listeNoResponse = new List<string>() { Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo"), Tools.Inst.GetStringDB(language, "setting_forward_combobox_number") };

            // Shares its object with comboBoxNoResponse.ItemsSource, like the other two list
            // fields.
            listComboNoResponse = listeNoResponse;

            comboBoxNoResponse = new softphone.UIElementEdit.ComboBoxEdit()
            {
                ItemsSource = listComboNoResponse,
                Margin = new Thickness(5, 0, 0, 0)
            };

            comboBoxNoResponse.SelectionChanged += new SelectionChangedEventHandler(Combo_noresponse_SelectionChanged);
            comboBoxNoResponse.DropDownOpened += ComboBoxNoResponse_DropDownOpened;
            comboBoxNoResponse.DropDownClosed += ComboBoxNoResponse_DropDownClosed;
            Grid.SetRow(comboBoxNoResponse, 1);
            Grid.SetColumn(comboBoxNoResponse, 1);

            gridNoResponse.Children.Add(comboBoxNoResponse);

            // Number entry for the no-response forward. Its placeholder handling matches the other
            // number boxes.
            textBoxNoResponseNumber = new softphone.UIElementEdit.TextBoxEdit();
            textBoxNoResponseNumber.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            textBoxNoResponseNumber.LostFocus += new RoutedEventHandler(TextBox_LostFocus);
            textBoxNoResponseNumber.Text = Tools.Inst.GetStringDB(language, "setting_forward_textbox_number");
            textBoxNoResponseNumber.Background = softphone.UIElementEdit.ColorEdit.Beige;
            textBoxNoResponseNumber.Visibility = Visibility.Hidden;
            textBoxNoResponseNumber.MinWidth = 135;
            textBoxNoResponseNumber.Margin = new Thickness(5, 0, 0, 0);
            textBoxNoResponseNumber.Foreground = softphone.UIElementEdit.ColorEdit.Black;
            textBoxNoResponseNumber.PreviewTextInput += textbox_PreviewTextInput;
            Grid.SetRow(textBoxNoResponseNumber, 1);
            Grid.SetColumn(textBoxNoResponseNumber, 2);

            gridNoResponse.Children.Add(textBoxNoResponseNumber);

            //FORWARD TO RADIO
            radioButtonNoResponseForwardTo = new RadioButton();
            // Same font-weight switching as the other radio handlers.
            radioButtonNoResponseForwardTo.Unchecked += RadioButtonNoResponseForwardTo_Unchecked;
            radioButtonNoResponseForwardTo.Checked += RadioButtonNoResponseForwardTo_Checked;

            TextBlock textBlock_NoResponseForwardTo = new TextBlock()
            {
                Text = Tools.Inst.GetStringDB(language, "setting_forward_forward_to"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                Height = Double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };

            radioButtonNoResponseForwardTo.Content = textBlock_NoResponseForwardTo;
            radioButtonNoResponseForwardTo.MinWidth = 125;
            radioButtonNoResponseForwardTo.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonNoResponseForwardTo.VerticalAlignment = VerticalAlignment.Center;
            radioButtonNoResponseForwardTo.Foreground = softphone.UIElementEdit.ColorEdit.Primary;
            radioButtonNoResponseForwardTo.VerticalContentAlignment = VerticalAlignment.Center;
            radioButtonNoResponseForwardTo.FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_radio_button_font_size");

            Grid.SetRow(radioButtonNoResponseForwardTo, 1);
            Grid.SetColumn(radioButtonNoResponseForwardTo, 0);

            gridNoResponse.Children.Add(radioButtonNoResponseForwardTo);

            // Indented under the forward-to row in column 0. The timeout box sits beside it in
            // column 1.
            textBlockNoResponseTimeout = new TextBlock()
            {
                Margin = new Thickness(40, 10, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = Tools.Inst.GetStringDB(language, "setting_forward_timeout"),
                Foreground = softphone.UIElementEdit.ColorEdit.Primary,
                MinWidth = 10
            };

            Grid.SetRow(textBlockNoResponseTimeout, 2);
            Grid.SetColumn(textBlockNoResponseTimeout, 0);

            gridNoResponse.Children.Add(textBlockNoResponseTimeout);

            // Fixed to 50 pixels. It holds the value that BtnSave_Click checks against the range 1
            // to 300 before saving a no-response forward.
            textBoxNoResponseTimeout = new softphone.UIElementEdit.TextBoxEdit()
            {
                Margin = new Thickness(0, 10, 0, 0),
                Foreground = softphone.UIElementEdit.ColorEdit.Black,
                Width = 50,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            Grid.SetRow(textBoxNoResponseTimeout, 2);
            Grid.SetColumn(textBoxNoResponseTimeout, 1);

            gridNoResponse.Children.Add(textBoxNoResponseTimeout);

            // Starts hidden with empty text. In the save path, only the mevo branch turns it
            // visible on a bad timeout.
            labelErrorForward = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Visibility = Visibility.Hidden,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = softphone.UIElementEdit.ColorEdit.Red,
                Text = "",
                FontSize = Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_error_font_size")
            };

            // The error label shares the third container row with the save button. The label is
            // centered and the button is right-aligned, so they do not overlap.
            Grid.SetRow(labelErrorForward, 2);
            grid_control_container.Children.Add(labelErrorForward);

            //button save changes
            buttonSave = new Button()
            {
                Style = (Style)Application.Current.Resources["RoundedButton"],
                Content = Tools.Inst.GetStringDB(language, "setting_forward_button_save"),
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Right,
                BorderThickness = new Thickness(0),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Medium,
                Background = softphone.UIElementEdit.ColorEdit.Primary,
                Width = 150,
                Height = 40,
                FontSize = 18
            };
            // BtnSave_Click builds and sends all three sections in one go.
            buttonSave.Click += new RoutedEventHandler(BtnSave_Click);

            Border borderBottom = new Border() { VerticalAlignment = VerticalAlignment.Bottom };

            // Shows the version string read from the user_param table, right-aligned in a
            // bottom-aligned border.
            textVersion = new TextBlock();
            string version = Tools.Inst.GetStringDB(user_param, "version");
            textVersion.Text = version;
            textVersion.TextAlignment = TextAlignment.Right;
            borderBottom.Child = textVersion;
            textVersion.FontSize = 16;
            grid_control_container.Children.Add(borderBottom);
            // Only four rows exist, and WPF clamps an out-of-range row index to the last row, so
            // the version text ends up in the bottom 0.2-star row.
            Grid.SetRow(borderBottom, 10);

            // The save button goes in the third row beside labelErrorForward.
            grid_control_container.Children.Add(buttonSave);
            Grid.SetRow(buttonSave, 2);
        }

        /// <summary>
        /// Runs after the no-response drop-down closes. It re-appends "other" only if an opened
        /// handler set the shared flag when it removed the entry.
        /// </summary>
        private void ComboBoxNoResponse_DropDownClosed(object sender, EventArgs e)
        {
            if (otherActivated)
            {
                listComboNoResponse.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                otherActivated = false;
            }
        }

        /// <summary>
        /// List.Remove returns true only when an "other" entry was present and removed. The flag
        /// records that, so the closed handler knows to restore it.
        /// </summary>
        private void ComboBoxNoResponse_DropDownOpened(object sender, EventArgs e)
        {
            if (listComboNoResponse.Remove(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
            {
                otherActivated = true;
            }
        }

        /// <summary>
        /// Busy counterpart of the no-response closed handler. It restores "other" at the end of
        /// listComboBusy when the shared flag is set.
        /// </summary>
        private void ComboBoxBusy_DropDownClosed(object sender, EventArgs e)
        {
            if (otherActivated)
            {
                listComboBusy.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                otherActivated = false;
            }
        }

        /// <summary>
        /// Takes "other" out of the busy list before it is shown and records the removal in
        /// otherActivated.
        /// </summary>
        private void ComboBoxBusy_DropDownOpened(object sender, EventArgs e)
        {
            if (listComboBusy.Remove(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
            {
                otherActivated = true;
            }
        }

        /// <summary>
        /// Restores "other" as the last all-calls item after the drop-down closes, if it was
        /// removed on opening.
        /// </summary>
        private void ComboBoxAllIncomingCall_DropDownClosed(object sender, EventArgs e)
        {
            if (otherActivated)
            {
                listComboAllIncomingCall.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                otherActivated = false;
            }
        }

        /// <summary>
        /// Removes "other" from the all-calls items while the drop-down is open, so the user cannot
        /// pick it.
        /// </summary>
        private void ComboBoxAllIncomingCall_DropDownOpened(object sender, EventArgs e)
        {
            if (listComboAllIncomingCall.Remove(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
            {
                otherActivated = true;
            }
        }

        /// <summary>
        /// Each Checked or Unchecked handler below sets only its own button's font weight. Together
        /// they show the selected option of each pair in medium weight and the other in regular.
        /// </summary>
        private void RadioButtonBusyDoNothing_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyDoNothing.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonBusyDoNothing_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyDoNothing.FontWeight = FontWeights.Medium;
        }

        private void RadioButtonNoResponseForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseForwardTo.FontWeight = FontWeights.Medium;
        }

        private void RadioButtonNoResponseForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseForwardTo.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonNoResponseDoNothing_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseDoNothing.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonNoResponseDoNothing_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonNoResponseDoNothing.FontWeight = FontWeights.Medium;
        }

        private void RadioButtonBusyForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyForwardTo.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonBusyForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonBusyForwardTo.FontWeight = FontWeights.Medium;
        }

        private void RadioButtonAllCallReject_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallReject.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonAllCallReject_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallReject.FontWeight = FontWeights.Medium;
        }

        private void RadioButtonAllCallForwardTo_Unchecked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallForwardTo.FontWeight = FontWeights.Regular;
        }

        private void RadioButtonAllCallForwardTo_Checked(object sender, RoutedEventArgs e)
        {
            radioButtonAllCallForwardTo.FontWeight = FontWeights.Medium;
        }

        private void Button_MouseDown(object sender, RoutedEventArgs e)
        {
            buttonSave.Background = new SolidColorBrush(Color.FromArgb(255, 12, 0, 255));
        }

        /// <summary>
        /// Reads the user and the forward rules from the web services and puts each section's
        /// controls into the matching state. Each section first normalizes its item list (a single
        /// mobile entry at index 0, "other" only when needed) and then converts the server's
        /// destination type into a combo box index. Because the list is normalized first, repeated
        /// calls do not stack extra entries.
        /// </summary>
        public void SetComboBoxValue()
        {
            try
            {
                // Without a successful authentication status, nothing is fetched. The method logs
                // and leaves the controls as they were.
                if (Tools.Inst.WindowsApi.WebServices.InfoAuth.status != HttpStatusCode.OK)
                {
                    Message.Error("(SettingPanel::SetComboBoxValue) Token auth null");
                    return;
                }

                // A blank user id also stops the load, without logging.
                if (string.IsNullOrWhiteSpace(Tools.Inst.WindowsApi.WebServices.InfoAuth.response.user_id))
                {
                    return;
                }

                // The user record decides whether a mobile entry is offered. Its data.mobile field
                // is checked for each section.
                jalnorel.WebServices.UserEntity user = Tools.Inst.WindowsApi.WebServices.GetUser();
               
                    // Only a SUCCESS status loads anything. For any other status the method ends
                    // with the controls unchanged and no popup.
                    if (user.Status == jalnorel.WebServices.StatusWebServices.SUCCESS)
                    {
                        // Fetches the three forward rules (usr, busy, na). Each one is read
                        // through forwards.First().dests.First(), so an empty dests list throws
                        // and ends in the generic error popup.
                        forwardEntity = Tools.Inst.WindowsApi.WebServices.GetForward();

                        //ALL CALLS COMBOBOX
                        if (listComboAllIncomingCall.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                            listComboAllIncomingCall.RemoveAt(0);

                        // The mobile entry is removed above and inserted again here only if the
                        // user has a mobile. Example: two calls with a mobile still leave exactly
                        // one mobile entry, at index 0.
                        if (user != null && !string.IsNullOrWhiteSpace(user.data.mobile))
                            listComboAllIncomingCall.Insert(0, Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile"));

                        // An existing usr rule with at least one forward drives the radio buttons
                        // and the combo box. Otherwise the section falls back to reject.
                        if (forwardEntity != null && forwardEntity.data.usr != null && forwardEntity.data.usr.forwards.Count > 0)
                        {
                            //Hide "nom de contact"
                            textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                            // Both the name and number cells start collapsed. The branches below
                            // show the number box again where it applies.
                            textBoxNumberAllIncomingCall.Visibility = Visibility.Collapsed;

                            //check if user want to transfer his incoming calls
                            if (forwardEntity.data.usr.name != null)
                            {
                                // A usr rule with a name is shown as "other". The name, formatted
                                // with FormatNumberToNationalFormat, goes into a read-only number
                                // box.
                                radioButtonAllCallForwardTo.IsChecked = true;
                                radioButtonAllCallReject.IsChecked = false;

                                if (!listComboAllIncomingCall.Contains(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                    listComboAllIncomingCall.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));

                                // "other" is guaranteed to be the last item just above, so Count -
                                // 1 selects it.
                                comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;

                                // The box is made read-only because this value comes from the
                                // server rule, not from a choice the user can edit here.
                                textBoxNumberAllIncomingCall.Text = Tools.Inst.FormatNumberToNationalFormat(forwardEntity.data.usr.name);
                                textBoxNumberAllIncomingCall.HorizontalAlignment = HorizontalAlignment.Left;
                                textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
                                textBoxNumberAllIncomingCall.IsReadOnly = true;
                                textBlockNameAllIncomingCall.Text = "Nom ";
                                textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                                textBlockNameAllIncomingCall.SetValue(Grid.ColumnProperty, 2);
                                textBoxNumberAllIncomingCall.SetValue(Grid.ColumnProperty, 3);
                            }
                            //check if user want to reject incoming calls
                            else if (forwardEntity.data.usr.forwards.First().dests.First().entity.type.Equals("NONE"))
                            {
                                // A destination type of "NONE" maps to the reject option. Font
                                // weights are also set directly so the pair looks right at once.
                                radioButtonAllCallReject.IsChecked = true;
                                radioButtonAllCallForwardTo.IsChecked = false;
                                radioButtonAllCallReject.FontWeight = FontWeights.Medium;
                                radioButtonAllCallForwardTo.FontWeight = FontWeights.Regular;
                            }
                            else
                            {
                                // Any other destination type means forward-to. The type is matched
                                // against the list below to find a combo box position.
                                radioButtonAllCallForwardTo.IsChecked = true;
                                radioButtonAllCallReject.IsChecked = false;
                                radioButtonAllCallReject.FontWeight = FontWeights.Regular;
                                radioButtonAllCallForwardTo.FontWeight = FontWeights.Medium;

                                // The index in this list matches the combo box position when a
                                // mobile entry is present at index 0. USER maps to 0, PHONE to 1
                                // (my_phone), MEVO to 2 (mevo), and E164 to 3 (number).
                                List<string> types = new List<string> { "USER", "PHONE", "MEVO", "E164", "NUMBER" };
                                int index = -1;

                                for (int i = 0; i < types.Count; i++)
                                {
                                    if (forwardEntity.data.usr.forwards.First().dests.First().entity.type.Equals(types[i]))
                                    {
                                        index = i;
                                        // NUMBER is moved down by one so that it lands on 3, the
                                        // same number entry as E164.
                                        if (types[i].Equals(types[4]))
                                        {
                                            index -= 1;
                                        }
                                    }
                                }

                                // -1 means the type is not in the list. That case is shown with
                                // "other" in the else branch further down.
                                if (index != -1)
                                {
                                    // A leftover "other" from an earlier load is dropped, so
                                    // indexes computed from the list count stay correct.
                                    if (listComboAllIncomingCall.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                        listComboAllIncomingCall.RemoveAt(listComboAllIncomingCall.Count - 1);

                                    // Positive indexes assumed a leading mobile entry. Without
                                    // one, they shift down by one. Example: MEVO gives 2 with a
                                    // mobile entry, or 1 in [my_phone, mevo, number].
                                    if (index > 0)
                                    {
                                        // phone is not inside combobox or, if added, not at position 0 so index must be decreased
                                        if (!listComboAllIncomingCall.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                                            index -= 1;

                                        // Setting SelectedIndex fires
                                        // Combo_allIncomingCall_SelectionChanged, which already
                                        // shows or collapses the number box for the new item.
                                        comboBoxAllIncomingCall.SelectedIndex = index;

                                        // Compared by value against the localized "number" text,
                                        // so only a number destination fills the box from the
                                        // server data.
                                        if (Equals(comboBoxAllIncomingCall.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                                        {
                                            // For E164 and NUMBER destinations, entity.data is
                                            // read as the number string. The USER branch reads the
                                            // same field as a JObject.
                                            string number = forwardEntity.data.usr.forwards.First().dests.First().entity.data;

                                            textBoxNumberAllIncomingCall.Text = Tools.Inst.FormatNumberToNationalFormat(number);
                                            textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
                                            textBoxNumberAllIncomingCall.IsReadOnly = false;
                                            textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                                            textBlockNameAllIncomingCall.SetValue(Grid.ColumnProperty, 2);
                                            textBoxNumberAllIncomingCall.SetValue(Grid.ColumnProperty, 3);
                                        }
                                    }
                                    else if (index == 0)
                                    {
                                        // USER destinations carry an object, and its property
                                        // values decide what to select. A null object leaves the
                                        // selection unchanged.
                                        JObject o = forwardEntity.data.usr.forwards.First().dests.First().entity.data;

                                        if (o != null)
                                        {
                                            foreach (JProperty x in o.Properties())
                                            {
                                                // A property value of "S164" is shown as "other".
                                                // The loop stops at the first such match.
                                                if (x.Value.ToString().Equals("S164"))
                                                {
                                                    listComboAllIncomingCall.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                                                    comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;
                                                    break;
                                                }
                                                else if (x.Value.ToString().Equals("GSM"))
                                                {
                                                    // "GSM" selects index 0, which is the mobile entry
                                                    // when the user has a mobile. The save path writes
                                                    // this same "GSM" value back for the mobile entry.
                                                    comboBoxAllIncomingCall.SelectedIndex = 0;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // for other new type that came up without being possible to handle at Softphone level
                                    if (!listComboAllIncomingCall.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                        listComboAllIncomingCall.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));

                                    // Let's hide choice and display if with a "other" choice
                                    comboBoxAllIncomingCall.SelectedIndex = listComboAllIncomingCall.Count - 1;
                                }
                            }
                        }
                        else
                        {
                            // With no usr forward rule, reject is selected and the combo box keeps
                            // its current selection.
                            radioButtonAllCallForwardTo.IsChecked = false;
                            radioButtonAllCallReject.IsChecked = true;
                        }

                        //BUSY COMBOBOX
                        if (listComboBusy.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                            listComboBusy.RemoveAt(0);

                        // Busy list normalization: at most one mobile entry, at index 0, and only
                        // when the user has a mobile.
                        if (!string.IsNullOrWhiteSpace(user.data.mobile))
                            listComboBusy.Insert(0, Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile"));

                        //check if user want to reject incoming calls
                        if (forwardEntity != null && forwardEntity.data.busy != null && forwardEntity.data.busy.forwards.Count > 0)
                        {
                            // A busy rule of type "NONE" selects do-nothing. Anything else is
                            // treated as forward-to.
                            if (forwardEntity.data.busy.forwards.First().dests.First().entity.type.Equals("NONE"))
                            {
                                radioButtonBusyDoNothing.IsChecked = true;
                                radioButtonBusyForwardTo.IsChecked = false;
                                radioButtonBusyDoNothing.FontWeight = FontWeights.Medium;
                                radioButtonBusyForwardTo.FontWeight = FontWeights.Regular;
                            }
                            else
                            {
                                radioButtonBusyForwardTo.IsChecked = true;
                                radioButtonBusyDoNothing.IsChecked = false;
                                radioButtonBusyDoNothing.FontWeight = FontWeights.Regular;
                                radioButtonBusyForwardTo.FontWeight = FontWeights.Medium;

                                // The busy list has no my_phone entry, so these positions assume
                                // [mobile, mevo, number]. USER maps to 0, MEVO to 1, E164 to 2,
                                // and NUMBER is moved to 2 below.
                                List<string> types = new List<string> { "USER", "MEVO", "E164", "NUMBER" };
                                int index = -1;

                                for (int i = 0; i < types.Count; i++)
                                {
                                    if (forwardEntity.data.busy.forwards.First().dests.First().entity.type.Equals(types[i]))
                                    {
                                        index = i;
                                        if (types[i].Equals(types[3]))
                                        {
                                            index -= 1;
                                        }
                                    }
                                }

                                // Checking wheter combobox 'others' was already there or not
                                if (listComboBusy.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                    listComboBusy.RemoveAt(listComboBusy.Count - 1);

                                // "other" has already been removed above, so an "other" selected
                                // later is always the entry appended in the branches that follow.
                                if (index != -1)
                                {
                                    if (index > 0)
                                    {
                                        // phone is not inside combobox or, if added, not at position 0 so index must be decreased
                                        if (!listComboBusy.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                                            index -= 1;

                                        // Without a mobile entry, MEVO goes 1 to 0 and E164 goes 2
                                        // to 1, matching [mevo, number].
                                        comboBoxBusy.SelectedIndex = index;

                                        if (Equals(comboBoxBusy.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                                        {
                                            string number = forwardEntity.data.busy.forwards.First().dests.First().entity.data;

                                            textBoxNumberBusy.Text = Tools.Inst.FormatNumberToNationalFormat(number);
                                            textBoxNumberBusy.Visibility = Visibility.Visible;
                                        }
                                    }
                                    else if (index == 0)
                                    {
                                        // Same USER handling as for all calls: "S164" appends and
                                        // selects "other", and "GSM" selects index 0.
                                        JObject o = forwardEntity.data.busy.forwards.First().dests.First().entity.data;

                                        if (o != null)
                                        {
                                            foreach (JProperty x in o.Properties())
                                            {
                                                if (x.Value.ToString().Equals("S164"))
                                                {
                                                    listComboBusy.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                                                    comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                                                    break;
                                                }
                                                else if (x.Value.ToString().Equals("GSM"))
                                                {
                                                    comboBoxBusy.SelectedIndex = 0;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An unknown busy type appends "other" unconditionally. This
                                    // is safe here because any trailing "other" was removed just
                                    // before.
                                    listComboBusy.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                                    comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                                }
                            }
                        }
                        else
                        {
                            // With no busy rule, do-nothing is checked, and "other" is appended if
                            // it is not already last.
                            radioButtonBusyDoNothing.IsChecked = true;
                            radioButtonBusyForwardTo.IsChecked = false;

                            // "other" combobox not already there so let's add and select it
                            if (!listComboBusy.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                listComboBusy.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));

                            // Selecting "other" also hides the busy number box through
                            // Combo_busyState_SelectionChanged.
                            comboBoxBusy.SelectedIndex = listComboBusy.Count - 1;
                        }

                        //NO RESPONSE COMBOBOX
                        if (listComboNoResponse.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                            listComboNoResponse.RemoveAt(listComboNoResponse.Count - 1);

                        // The no-response list drops a trailing "other" first and then normalizes
                        // the mobile entry, so both ends are in a known state before indexing.
                        if (listComboNoResponse.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                            listComboNoResponse.RemoveAt(0);

                        if (user != null && !string.IsNullOrWhiteSpace(user.data.mobile))
                            listComboNoResponse.Insert(0, Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile"));

                        // The timeout is shown whenever a no-response rule exists, even when its
                        // destination is "NONE".
                        if (forwardEntity != null && forwardEntity.data.na != null && forwardEntity.data.na.forwards.Count > 0)
                        {
                            // A server timeout of -1 is shown as "0". The save path in turn sends
                            // -1 when do-nothing is checked.
                            if (forwardEntity.data.na.forwards.First().dests.First().timeout.ToString().Equals("-1"))
                            {
                                textBoxNoResponseTimeout.Text = "0";
                            }
                            else
                            {
                                textBoxNoResponseTimeout.Text = forwardEntity.data.na.forwards.First().dests.First().timeout.ToString();
                            }
                            //check if user want to reject incoming calls
                            if (forwardEntity.data.na.forwards.First().dests.First().entity.type.Equals("NONE"))
                            {
                                // "NONE" selects do-nothing for no response. Font weights are set
                                // along with the checked state.
                                radioButtonNoResponseDoNothing.IsChecked = true;
                                radioButtonNoResponseForwardTo.IsChecked = false;
                                radioButtonNoResponseDoNothing.FontWeight = FontWeights.Medium;
                                radioButtonNoResponseForwardTo.FontWeight = FontWeights.Regular;
                            }
                            else
                            {
                                radioButtonNoResponseForwardTo.IsChecked = true;
                                radioButtonNoResponseDoNothing.IsChecked = false;
                                radioButtonNoResponseDoNothing.FontWeight = FontWeights.Regular;
                                radioButtonNoResponseForwardTo.FontWeight = FontWeights.Medium;

                                // Same mapping as for busy: USER 0, MEVO 1, E164 2, and NUMBER is
                                // moved to 2.
                                List<string> types = new List<string> { "USER", "MEVO", "E164", "NUMBER" };
                                int index = -1;

                                for (int i = 0; i < types.Count; i++)
                                {
                                    if (forwardEntity.data.na.forwards.First().dests.First().entity.type.Equals(types[i]))
                                    {
                                        index = i;
                                        if (types[i].Equals(types[3]))
                                        {
                                            index -= 1;
                                        }
                                    }
                                }

                                // Unlike the other two sections, the number and timeout handling
                                // below runs for both the positive-index and the USER cases.
                                if (index != -1)
                                {
                                    if (index > 0)
                                    {
                                        // phone is not inside combobox or, if added, not at position 0 so index must be decreased
                                        if (!listComboNoResponse.First().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                                            index -= 1;

                                        // Example: a MEVO rule without a mobile entry gives 1 - 1
                                        // = 0, which is mevo in [mevo, number].
                                        comboBoxNoResponse.SelectedIndex = index;
                                    }
                                    else if (index == 0)
                                    {
                                        // USER rules decide between "other" and the mobile entry
                                        // from the object's property values, as in the other
                                        // sections.
                                        JObject o = forwardEntity.data.na.forwards.First().dests.First().entity.data;

                                        if (o != null)
                                        {
                                            foreach (JProperty x in o.Properties())
                                            {
                                                if (x.Value.ToString().Equals("S164"))
                                                {
                                                    listComboNoResponse.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                                                    comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                                                    break;
                                                }
                                                else if (x.Value.ToString().Equals("GSM"))
                                                {
                                                    comboBoxNoResponse.SelectedIndex = 0;
                                                }
                                            }
                                        }
                                    }

                                    // The number box is filled only when the resulting selection
                                    // is the localized "number" item.
                                    if (Equals(comboBoxNoResponse.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                                    {
                                        string number = forwardEntity.data.na.forwards.First().dests.First().entity.data;

                                        textBoxNoResponseNumber.Text = Tools.Inst.FormatNumberToNationalFormat(number);
                                        textBoxNoResponseNumber.Visibility = Visibility.Visible;
                                    }

                                    // The timeout is written again here with the same rule: -1 is
                                    // shown as "0".
                                    if (forwardEntity.data.na.forwards.First().dests.First().timeout.ToString().Equals("-1"))
                                    {
                                        textBoxNoResponseTimeout.Text = "0";
                                    }
                                    else
                                    {
                                        textBoxNoResponseTimeout.Text = forwardEntity.data.na.forwards.First().dests.First().timeout.ToString();
                                    }
                                }
                                else
                                {
                                    // An unknown type appends "other" and selects it. Any earlier
                                    // "other" was removed at the start of this section.
                                    listComboNoResponse.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));
                                    comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                                }
                            }
                        }
                        else
                        {
                            // With no no-response rule, do-nothing is checked, "other" is selected
                            // and the timeout shows "0".
                            radioButtonNoResponseDoNothing.IsChecked = true;
                            radioButtonNoResponseForwardTo.IsChecked = false;

                            // "other" combobox not already there so let's add and select it
                            if (!listComboNoResponse.Last().Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                                listComboNoResponse.Add(Tools.Inst.GetStringDB(language, "setting_forward_combobox_other"));

                            comboBoxNoResponse.SelectedIndex = listComboNoResponse.Count - 1;
                            // This also replaces any timeout left from a previous load.
                            textBoxNoResponseTimeout.Text = "0";
                        }
                    }
            }
            catch (WindowMessage ex)
            {
                // A WindowMessage thrown during loading is shown as a server-side error popup. The
                // controls stay in whatever state they had reached.
                Tools.Inst.GetPopupMessage.Show("ERREUR", "Le serveur distant à renvoyé une erreur pendant la récupération des renvois d'appels", false);
                Message.Error("(SettingPanelForward::SetComboBoxValue)", ex);
            }
            catch (Exception ex)
            {
                // Any other exception, such as an empty forwards or dests list, gets the generic
                // error popup and is logged.
                Tools.Inst.GetPopupMessage.Show("ERREUR", "L'application a rencontré une erreur pendant les récupération des renvois d'appels", false);
                Message.Error("(SettingPanelForward::SetComboBoxValue)", ex);
            }
        }

        /// <summary>
        /// Shows an editable number box only for the localized "number" item. Every other choice
        /// collapses it, and the name label stays collapsed either way.
        /// </summary>
        private void Combo_allIncomingCall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
            {
                textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                textBoxNumberAllIncomingCall.IsReadOnly = false;
                textBoxNumberAllIncomingCall.Visibility = Visibility.Visible;
            }
            else
            {
                textBlockNameAllIncomingCall.Visibility = Visibility.Collapsed;
                textBoxNumberAllIncomingCall.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The busy number box is visible only while "number" is selected.
        /// </summary>
        private void Combo_busyState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
            {
                textBoxNumberBusy.Visibility = Visibility.Visible;
            }
            else
            {
                textBoxNumberBusy.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same rule for the no-response number box.
        /// </summary>
        private void Combo_noresponse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
            {
                textBoxNoResponseNumber.Visibility = Visibility.Visible;
            }
            else
            {
                textBoxNoResponseNumber.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// If the box still holds the placeholder, it is emptied and the text is switched to black
        /// for typing. Typed text is left alone.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(language, "setting_forward_textbox_number"))
            {
                ((TextBox)sender).Foreground = softphone.UIElementEdit.ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// Rejects each text input that is not an integer. Example: "7" passes, while "+" or "a" is
        /// dropped.
        /// </summary>
        private void textbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!int.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A blank box gets the placeholder back in anthracite, so it reads as empty rather than as
        /// a number.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(language, "setting_forward_textbox_number");
                ((TextBox)sender).Foreground = softphone.UIElementEdit.ColorEdit.Anthracite;
            }
        }

        /// <summary>
        /// Entry point when the page is shown: hides the error line and reloads from the server.
        /// </summary>
        public void Focus()
        {
            labelErrorForward.Text = "";
            labelErrorForward.Visibility = Visibility.Collapsed;
            SetComboBoxValue();
        }

        /// <summary>
        /// Rebuilds the controls from scratch. Nothing is loaded into them until Focus or
        /// SetComboBoxValue runs.
        /// </summary>
        public void Refresh()
        {
            SetForwardView();
        }

        /// <summary>
        /// Builds a complete forward entity from the controls and patches each of the three
        /// sections separately. A bad no-response timeout returns before anything is sent. Any
        /// exception shows the not-saved popup, and patches already sent before the failure stay
        /// sent.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            #region create entities and data

            // A new entity with exactly one forward and one destination per section, so every
            // First() below has an element to act on.
            forwardEntity = new jalnorel.WebServices.ForwardEntity();

            forwardEntity.data = new jalnorel.WebServices.ForwardData();
            forwardEntity.data.usr = new jalnorel.WebServices.Usr();
            forwardEntity.data.usr.forwards = new List<jalnorel.WebServices.DataForward>();
            forwardEntity.data.usr.forwards.Add(new jalnorel.WebServices.DataForward());
            forwardEntity.data.usr.forwards.First().dests = new List<jalnorel.WebServices.DataDest>();
            forwardEntity.data.usr.forwards.First().dests.Add(new jalnorel.WebServices.DataDest());
            forwardEntity.data.usr.forwards.First().dests.First().entity = new jalnorel.WebServices.DataEntity();

            forwardEntity.data.busy = new jalnorel.WebServices.Busy();
            forwardEntity.data.busy.forwards = new List<jalnorel.WebServices.DataForward>();
            forwardEntity.data.busy.forwards.Add(new jalnorel.WebServices.DataForward());
            forwardEntity.data.busy.forwards.First().dests = new List<jalnorel.WebServices.DataDest>();
            forwardEntity.data.busy.forwards.First().dests.Add(new jalnorel.WebServices.DataDest());
            forwardEntity.data.busy.forwards.First().dests.First().entity = new jalnorel.WebServices.DataEntity();

            forwardEntity.data.na = new jalnorel.WebServices.Na();
            forwardEntity.data.na.forwards = new List<jalnorel.WebServices.DataForward>();
            forwardEntity.data.na.forwards.Add(new jalnorel.WebServices.DataForward());
            forwardEntity.data.na.forwards.First().dests = new List<jalnorel.WebServices.DataDest>();
            forwardEntity.data.na.forwards.First().dests.Add(new jalnorel.WebServices.DataDest());
            forwardEntity.data.na.forwards.First().dests.First().entity = new jalnorel.WebServices.DataEntity();

            #endregion

            try
            {
                // The all-calls destination always gets a timeout of -1.
                forwardEntity.data.usr.forwards.First().dests.First().timeout = -1;
                // Reject sends type "NONE" with empty data and clears the number box.
                if (radioButtonAllCallReject.IsChecked == true)
                {
                    forwardEntity.data.usr.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.usr.forwards.First().dests.First().entity.data = "";
                    textBoxNumberAllIncomingCall.Clear();
                }
                else
                {
                    // Each combo item maps to a server type: my_phone to "PHONE", mevo to "MEVO"
                    // with data "DEFAULT", number to "E164", and mobile to "USER".
                    if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_my_phone")))
                    {
                        forwardEntity.data.usr.forwards.First().dests.First().entity.type = "PHONE";
                        forwardEntity.data.usr.forwards.First().dests.First().entity.data = "";
                    }
                    else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo")))
                    {
                        // The mevo destination carries the fixed data "DEFAULT", and any typed
                        // number is cleared.
                        forwardEntity.data.usr.forwards.First().dests.First().entity.type = "MEVO";
                        forwardEntity.data.usr.forwards.First().dests.First().entity.data = "DEFAULT";
                        textBoxNumberAllIncomingCall.Clear();
                    }
                    else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                    {
                        // The typed number is sent formatted by FormatNumberToNationalFormat, and
                        // the box is updated to the same formatted text.
                        forwardEntity.data.usr.forwards.First().dests.First().entity.type = "E164";
                        forwardEntity.data.usr.forwards.First().dests.First().entity.data = Tools.Inst.FormatNumberToNationalFormat(textBoxNumberAllIncomingCall.Text);
                        textBoxNumberAllIncomingCall.Text = Tools.Inst.FormatNumberToNationalFormat(textBoxNumberAllIncomingCall.Text);
                    }
                    else if (comboBoxAllIncomingCall.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                    {
                        // The mobile entry is sent as a USER destination whose object has dest
                        // "GSM" and an empty id. The load path recognizes this by its "GSM" value.
                        jalnorel.WebServices.DataOfEntityStructure mobile = new jalnorel.WebServices.DataOfEntityStructure();
                        mobile.dest = "GSM";
                        mobile.id = "";

                        forwardEntity.data.usr.forwards.First().dests.First().entity.type = "USER";
                        forwardEntity.data.usr.forwards.First().dests.First().entity.data = mobile;
                    }
                }

                // Busy uses the same mappings, without a my_phone option.
                if (radioButtonBusyDoNothing.IsChecked == true)
                {
                    forwardEntity.data.busy.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.busy.forwards.First().dests.First().entity.data = "";
                    textBoxNumberBusy.Clear();
                }
                else
                {
                    // Busy mobile becomes a USER destination with the same "GSM" object as in the
                    // all-calls section.
                    if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                    {
                        jalnorel.WebServices.DataOfEntityStructure mobile = new jalnorel.WebServices.DataOfEntityStructure();
                        mobile.dest = "GSM";
                        mobile.id = "";

                        forwardEntity.data.busy.forwards.First().dests.First().entity.type = "USER";
                        forwardEntity.data.busy.forwards.First().dests.First().entity.data = mobile;
                    }
                    else if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo")))
                    {
                        forwardEntity.data.busy.forwards.First().dests.First().entity.type = "MEVO";
                        forwardEntity.data.busy.forwards.First().dests.First().entity.data = "DEFAULT";
                        textBoxNumberBusy.Clear();
                    }
                    else if (comboBoxBusy.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                    {
                        forwardEntity.data.busy.forwards.First().dests.First().entity.type = "E164";
                        forwardEntity.data.busy.forwards.First().dests.First().entity.data = Tools.Inst.FormatNumberToNationalFormat(textBoxNumberBusy.Text);
                        textBoxNumberBusy.Text = Tools.Inst.FormatNumberToNationalFormat(textBoxNumberBusy.Text);
                    }
                }

                // Do-nothing sends "NONE" with a -1 timeout. The timeout box is not parsed in this
                // branch.
                if (radioButtonNoResponseDoNothing.IsChecked == true)
                {
                    forwardEntity.data.na.forwards.First().dests.First().entity.type = "NONE";
                    forwardEntity.data.na.forwards.First().dests.First().entity.data = "";
                    forwardEntity.data.na.forwards.First().dests.First().timeout = -1;
                    textBoxNoResponseNumber.Clear();
                }
                else
                {
                    if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mobile")))
                    {
                        // Each forward-to branch checks the timeout before sending. Example: "0"
                        // or "301" shows the timeout popup and returns with nothing sent, while
                        // "30" passes.
                        if (int.Parse(textBoxNoResponseTimeout.Text) <= 0 || int.Parse(textBoxNoResponseTimeout.Text) > 300)
                        {
                            Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_title"), Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_message"), false);
                            return;
                        }
                        // A valid timeout collapses the error line before the mobile destination
                        // is built.
                        labelErrorForward.Visibility = Visibility.Collapsed;
                        jalnorel.WebServices.DataOfEntityStructure mobile = new jalnorel.WebServices.DataOfEntityStructure();
                        mobile.dest = "GSM";
                        mobile.id = "";
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "USER";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = mobile;
                    }
                    else if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_mevo")))
                    {
                        if (int.Parse(textBoxNoResponseTimeout.Text) <= 0 || int.Parse(textBoxNoResponseTimeout.Text) > 300)
                        {
                            Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_title"), Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_message"), false);
                            // In the mevo branch, a bad timeout also makes the error line visible
                            // besides showing the popup.
                            labelErrorForward.Visibility = Visibility.Visible;
                            return;
                        }
                        labelErrorForward.Visibility = Visibility.Hidden;
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "MEVO";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = "DEFAULT";
                        textBoxNoResponseNumber.Clear();
                    }
                    else if (comboBoxNoResponse.SelectedValue.Equals(Tools.Inst.GetStringDB(language, "setting_forward_combobox_number")))
                    {
                        if (int.Parse(textBoxNoResponseTimeout.Text) <= 0 || int.Parse(textBoxNoResponseTimeout.Text) > 300)
                        {
                            Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_title"), Tools.Inst.GetStringDB(language, "setting_forward_error_timeout_message"), false);
                            return;
                        }
                        labelErrorForward.Visibility = Visibility.Hidden;
                        forwardEntity.data.na.forwards.First().dests.First().entity.type = "E164";
                        forwardEntity.data.na.forwards.First().dests.First().entity.data = Tools.Inst.FormatNumberToNationalFormat(textBoxNoResponseNumber.Text);
                        textBoxNoResponseNumber.Text = Tools.Inst.FormatNumberToNationalFormat(textBoxNoResponseNumber.Text);
                    }
                }

                // For any no-response choice except do-nothing, the timeout box value is sent. If
                // the text is not an integer, int.Parse throws and the not-saved popup appears.
                if (radioButtonNoResponseDoNothing.IsChecked == false)
                {
                    forwardEntity.data.na.forwards.First().dests.First().timeout = int.Parse(textBoxNoResponseTimeout.Text);
                }

                // Each section is patched on its own, identified by forwardType "usr", "na" or
                // "busy", with an empty userId.
                jalnorel.WebServices.ForwardEntityFormated forwardEntityFormatedUsr = new jalnorel.WebServices.ForwardEntityFormated() { userId = "", forwardType = "usr", forwards = forwardEntity.data.usr.forwards };
                // A section whose combo box shows "other" is not patched. This depends only on the
                // combo box selection, so a checked reject option is not sent while "other" is
                // selected.
                if (!Equals(comboBoxAllIncomingCall.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                {
                    Tools.Inst.WindowsApi.WebServices.PatchForward(forwardEntityFormatedUsr);
                }


                // The no-response rule is sent second, unless its combo box shows "other".
                jalnorel.WebServices.ForwardEntityFormated forwardEntityFormatedNa = new jalnorel.WebServices.ForwardEntityFormated() { userId = "", forwardType = "na", forwards = forwardEntity.data.na.forwards };
                if (!Equals(comboBoxNoResponse.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                {
                    Tools.Inst.WindowsApi.WebServices.PatchForward(forwardEntityFormatedNa);
                }

                // Busy is patched last. An exception in either earlier patch skips it.
                jalnorel.WebServices.ForwardEntityFormated forwardEntityFormatedBusy = new jalnorel.WebServices.ForwardEntityFormated() { userId = "", forwardType = "busy", forwards = forwardEntity.data.busy.forwards };
                if (!Equals(comboBoxBusy.SelectedValue, Tools.Inst.GetStringDB(language, "setting_forward_combobox_other")))
                {
                    Tools.Inst.WindowsApi.WebServices.PatchForward(forwardEntityFormatedBusy);
                }

                // The success popup appears only after all sections that were not skipped have
                // been patched without an exception.
                Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(language, "setting_forward_error_success_title"), Tools.Inst.GetStringDB(language, "setting_forward_error_success_message"), false);
                Message.Info("(SettingPanel::BtnSave) saving forward successed");
            }
            catch (Exception ex)
            {
                // Parse errors and service failures both end here with the not-saved popup and a
                // log entry.
                Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(language, "setting_forward_error_not_save_title"), Tools.Inst.GetStringDB(language, "setting_forward_error_not_save"), false);
                Message.Error("(SettingPanel::BtnSave) Exception occured when saving settings : ", ex);
            }
        }
    }
}
