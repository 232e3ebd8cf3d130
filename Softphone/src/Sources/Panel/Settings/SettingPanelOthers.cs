/*
 * Builds a WPF settings page entirely in code and exposes its root Grid through GridContent. The
 * page covers the incoming-call ringer with a play/stop preview, the window close behaviour, start
 * at Windows login, and two CRM link sections: the Zoho row and the "Fiche" link with its call
 * type, number format and URL. The constructor runs SetOtherView once, which creates every
 * control, places it in a 14-row grid inside a ScrollViewer and restores its state from values
 * read through Tools.Inst. Most controls save their value as soon as it changes; the save button
 * only shows a confirmation popup. isZohoActivated and isFicheActivated mirror the stored
 * zoho_activate and link_activate flags, the toggle handlers branch on them, and Focus re-reads
 * the flags so the two stay in step.
 */
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using PhoneNumbers;
using softphone;
using Softphone.Sources.UI.Elements;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Softphone.Sources.Panel.Settings
{
    /// <summary>
    /// Holds every control of the page as a field so that event handlers and the public Zoho
    /// methods can restyle or hide them after SetOtherView has built them.
    /// </summary>
    class SettingPanelOthers
    {
        /// <summary>
        /// Root element handed to the host through GridContent; SetOtherView replaces it with a
        /// fresh Grid, so a host holding the old instance would not see a rebuild.
        /// </summary>
        protected Grid _grid_content;
        public Grid GridContent { get => _grid_content; set => _grid_content = value; }

        /// <summary>
        /// Content of the ScrollViewer and parent of every section: row 0 CTI title, 1 ringer, 2
        /// close title, 3 close choice plus separator, 4 start-at-login checkbox, 5 CRM title, 6
        /// Zoho row, 7 Zoho status label and buttons, 9 Fiche toggle, 10 call type, 11 number
        /// format, 12 URL, 13 save button and version.
        /// </summary>
        Grid grid_control_container_left;

        Border rectangle_title_CTI;
        Border rectangle_title_close, rectangle_title_link;

        TextBlock textblock_title_CTI;
        TextBlock textblock_title_close, textblock_title_link;
        TextBlock textblock_title_close_message, textblock_title_open_message, textblock_title_ringing_message, textblock_title_activate_link, textblock_title_type_link,textblock_title_type_number, textblock_title_link_url;

        /// <summary>
        /// The selected index of combobox_close, combobox_type and comboBoxFormatNumber is what the
        /// handlers store or compare, so it depends on the order of the matching list below.
        /// </summary>
        softphone.UIElementEdit.ComboBoxEdit combobox_close, combobox_ringing, combobox_type, comboBoxFormatNumber;
        softphone.UIElementEdit.TextBoxEdit textBoxUrl;
        /// <summary>
        /// Item sources of the combo boxes; list_combo_all_ringing holds ringer file names without
        /// extension, and the other lists hold localized labels whose position gives the stored
        /// index.
        /// </summary>
        List<string> list_combo_all_close, list_combo_all_ringing, list_combo_all_type, listAllFormatNumber;

        /// <summary>
        /// Row grids built in SetOtherView; grid_link_url, grid_link_type and GridLinkFormatNumber
        /// are shown or collapsed together whenever the Fiche link is switched.
        /// </summary>
        Grid grid_close,gridOpen, grid_ringing, grid_link_url, grid_link_activate, grid_link_type,GridLinkFormatNumber;

        CheckBox checkboxOpen;

        TextBlock textVersion;

        StackPanel stackpanel_bottom;
        Grid gridLinkZoho;
        Button buttonLinkZoho,buttonLinkZohoValidation, buttonLinkZohoRefresh, buttonLinkZohoUpdate;
        Border borderZoho, borderValidationZoho, borderRefreshZoho, borderUpdateZoho, borderFiche;
        TextBlock textblockTitleActivateLinkZoho,connectionZohoLabel;
        /// <summary>
        /// Current on/off state of the Zoho and Fiche toggles; ButtonZoho_Click and
        /// ButtonFiche_Click choose their branch from these and invert them afterwards, so they
        /// must match what the button looks like.
        /// </summary>
        bool isZohoActivated,isFicheActivated;
        Button buttonLinkFiche, button_save;
        /// <summary>
        /// Play and stop preview buttons share one grid cell; Play and Stop swap their visibility
        /// so only one of them shows at a time.
        /// </summary>
        GroupButtonImage gp_btn_two, gp_btn_two_stop;

        /// <summary>
        /// The logger is created for typeof(SettingPanel), not for this class, so its entries carry
        /// that type's logger name.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(
           typeof(SettingPanel));

        /// <summary>
        /// Popup opened by the information button beside the URL field; it is received from the
        /// caller and only shown here, never created.
        /// </summary>
        softphone.InformationPopUp _informationPopUp;

        /// <summary>
        /// Stores the popup, then builds the whole view immediately, so GridContent is ready as
        /// soon as the constructor returns.
        /// </summary>
        public SettingPanelOthers(softphone.InformationPopUp informationPopUp)
        {
            _informationPopUp = informationPopUp;
            SetOtherView();
        }

        /// <summary>
        /// Builds the page top to bottom and restores each control from stored values. Where a
        /// handler is attached before an initial value is set, restoring that value can itself run
        /// the handler; the checkbox is the exception and gets its handlers only after IsChecked is
        /// set.
        /// </summary>
        void SetOtherView()
        {
            GridContent = null;
            GridContent = new Grid();

            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            grid_control_container_left = null;
            grid_control_container_left = new Grid();
            // Wrapping the row grid in a ScrollViewer lets the page scroll when the sections are
            // taller than the space the host gives it.
            ScrollViewer ScrollView = new ScrollViewer
            {
                Content = grid_control_container_left
            };
            GridContent.Children.Add(ScrollView);
            Grid.SetColumn(ScrollView, 0);
            grid_control_container_left.ShowGridLines = Tools.Inst.showGridLines;

            // The fixed 35-pixel rows hold the section title bars; the other rows size to their
            // content.
            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(35, GridUnitType.Pixel);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            // With GridUnitType.Auto the number passed to GridLength has no effect; the row takes
            // the height of its content.
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.15, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(35, GridUnitType.Pixel);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.15, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.15, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(35, GridUnitType.Pixel);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Auto);

            grid_control_container_left.RowDefinitions.Add(new RowDefinition());
            // The last row is Star-sized, so it takes whatever height is left and its
            // bottom-aligned save button and version text sit at the foot of the page.
            grid_control_container_left.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);

            grid_control_container_left.Margin = new Thickness(30, 30, 30, 30);

            // CTI
            rectangle_title_CTI = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Primary, softphone.UIElementEdit.ColorEdit.Primary, new CornerRadius(3), 1);

            textblock_title_CTI = new TextBlock
            {
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_cti_title"),
                Margin = new Thickness(20, 0, 5, 0),
                FontSize = 18,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Regular,
                VerticalAlignment = VerticalAlignment.Center
            };


            // The title border goes into row 0 and the text block becomes its only child, so the
            // border's fill is the title bar's background.
            grid_control_container_left.Children.Add(rectangle_title_CTI);
            Grid.SetRow(rectangle_title_CTI, 0);
            rectangle_title_CTI.Child = textblock_title_CTI;

            // Three columns: the label takes the star share, the combo box and the preview buttons
            // size to content and stay beside it.
            grid_ringing = new Grid();
            grid_ringing.ColumnDefinitions.Add(new ColumnDefinition());
            grid_ringing.ColumnDefinitions.Last().Width = new GridLength(0.6, GridUnitType.Star);
            grid_ringing.ColumnDefinitions.Add(new ColumnDefinition());
            grid_ringing.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            grid_ringing.ColumnDefinitions.Add(new ColumnDefinition());
            grid_ringing.ColumnDefinitions.Last().Width = new GridLength(0.4, GridUnitType.Auto);
            grid_ringing.VerticalAlignment = VerticalAlignment.Center;
            grid_ringing.Margin = new Thickness(20);

            textblock_title_ringing_message = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_alarm_text"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                Height = double.NaN,
                Margin = new Thickness(0, 0, 5, 0)
            };
            grid_ringing.Children.Add(textblock_title_ringing_message);
            Grid.SetColumn(textblock_title_ringing_message, 0);

            // Collects the ringer names shown in the combo box from the .wav files in ringers/ring
            // under the application base directory; the folder must exist, since
            // DirectoryInfo.GetFiles throws DirectoryNotFoundException otherwise.
            list_combo_all_ringing = new List<string>();
            DirectoryInfo d = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ringers", "ring"));
            FileInfo[] Files = d.GetFiles("*.wav");
            foreach (FileInfo f in Files)
            {
                // Keeps only files whose name contains ".wav" in lower case, because the
                // case-sensitive Replace leaves other names unchanged; for example "Bip.wav" is
                // listed as "Bip", while "Bip.WAV" matches the search pattern but is skipped here.
                if (!f.Name.Equals(f.Name.Replace(".wav", "")))
                { 
                    list_combo_all_ringing.Add(f.Name.Replace(".wav", ""));
                }
            }

            combobox_ringing = new softphone.UIElementEdit.ComboBoxEdit
            {
                ItemsSource = list_combo_all_ringing,
                Margin = new Thickness(0, 5, 0, 5),
            };

            // The handler is attached before the initial selection and before the preview buttons
            // exist, which is why Stop checks those buttons for null.
            combobox_ringing.SelectionChanged += Combo_ringing_SelectionChanged;

            // Picks the initial ringer in three steps: a stored non-blank name wins; otherwise
            // "Ordinateur" if such a file exists; otherwise the first file found. The last two
            // cases also store the choice, and with no .wav files nothing is selected or stored.
            string ringer_selected = Tools.Inst.GetStrRegistry("selected_ringer");
            if (!string.IsNullOrWhiteSpace(ringer_selected))
            {
                // The stored name is assigned as text without checking that the file is still in
                // the list.
                combobox_ringing.Text = ringer_selected; 
                
            }
            else if (list_combo_all_ringing.Contains("Ordinateur"))
            {
                Tools.Inst.SetRegistry("selected_ringer", "Ordinateur");
                combobox_ringing.Text = "Ordinateur";
            }
            else if (list_combo_all_ringing.Any())
            { 
                Tools.Inst.SetRegistry("selected_ringer", list_combo_all_ringing.First());
                combobox_ringing.Text = list_combo_all_ringing.First();
            }

            grid_ringing.Children.Add(combobox_ringing);
            Grid.SetColumn(combobox_ringing, 1);

            // Play button group; clicking it calls Play with the button as context.
            gp_btn_two = new GroupButtonImageOne(new List<ButtonImage>() {
                new ButtonImage("listen", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_play_ring"), Play, this, 30) }, null, 0)
            {
            };

            // Stop button group built the same way, calling Stop when clicked.
            gp_btn_two_stop = new GroupButtonImageOne(new List<ButtonImage>() {
                new ButtonImage("stop", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_play_ring"), Stop, this, 30) }, null, 0)
            {
            };
            // When the ringer row loses mouse capture, ComboBoxClose_LostFocus stops any preview
            // that is playing.
            grid_ringing.LostMouseCapture += ComboBoxClose_LostFocus;

            gp_btn_two.StackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            gp_btn_two.StackPanel.Margin = new Thickness(10, 0, 0, 0);
            // The stop button starts collapsed; both groups are placed in column 2, and Play and
            // Stop switch which one is visible.
            gp_btn_two_stop.StackPanel.Visibility = Visibility.Collapsed;
            gp_btn_two_stop.StackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            gp_btn_two_stop.StackPanel.Margin = new Thickness(10, 0, 0, 0);
            // Giving the stop group the play group's height keeps the row from changing height
            // when the two are swapped.
            gp_btn_two_stop.StackPanel.Height = gp_btn_two.StackPanel.Height;
            grid_ringing.Children.Add(gp_btn_two.StackPanel);
            // Grid.SetColumn only sets an attached value, so calling it before or after adding the
            // child to the grid gives the same result.
            Grid.SetColumn(gp_btn_two_stop.StackPanel, 2);
            grid_ringing.Children.Add(gp_btn_two_stop.StackPanel);
            Grid.SetColumn(gp_btn_two.StackPanel, 2);

            grid_control_container_left.Children.Add(grid_ringing);
            Grid.SetRow(grid_ringing, 1);

            //close actions

            rectangle_title_close = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Primary, softphone.UIElementEdit.ColorEdit.Primary, new CornerRadius(3), 1);

            textblock_title_close = new TextBlock
            {
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_close_title"),
                Margin = new Thickness(20, 0, 5, 0),
                FontSize = 18,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Regular,
                VerticalAlignment = VerticalAlignment.Center
            };


            grid_control_container_left.Children.Add(rectangle_title_close);
            // Row 2 holds the title bar of the close section.
            Grid.SetRow(rectangle_title_close, 2);
            rectangle_title_close.Child = textblock_title_close;

            // Label in a star column and the combo box in an auto column, the same two-column
            // layout used by the rows below.
            grid_close = new Grid();
            grid_close.ColumnDefinitions.Add(new ColumnDefinition());
            grid_close.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            grid_close.ColumnDefinitions.Add(new ColumnDefinition());
            grid_close.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            grid_close.Margin = new Thickness(20);
            grid_close.VerticalAlignment = VerticalAlignment.Center;

            textblock_title_close_message = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_close_text"),
                FontWeight = FontWeights.Medium,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                Height = double.NaN,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            grid_close.Children.Add(textblock_title_close_message);
            Grid.SetColumn(textblock_title_close_message, 0);

            // Index 0 means hiding to the taskbar and index 1 means exiting; the initial selection
            // below and Combo_close_SelectionChanged both rely on this order.
            list_combo_all_close = new List<string>()
            {
                softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_close_taskbar"),
                softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_close_exit")
            };

            combobox_close = new softphone.UIElementEdit.ComboBoxEdit
            {
                ItemsSource = list_combo_all_close,
            };

            // The handler is attached before SelectedIndex is set, so restoring the choice runs
            // Combo_close_SelectionChanged once. App.Current.MainWindow must therefore already be
            // a MainWindow when this panel is constructed.
            combobox_close.SelectionChanged += Combo_close_SelectionChanged;

            grid_close.Children.Add(combobox_close);
            Grid.SetColumn(combobox_close, 1);

            // Only the exact stored value "exit" selects index 1; any other stored value,
            // including an empty one, selects the taskbar option.
            if (Tools.Inst.GetStrRegistry("closing").Equals("exit"))
            {
                combobox_close.SelectedIndex = 1; 
            }
            else
            {
                combobox_close.SelectedIndex = 0;
            }

            grid_control_container_left.Children.Add(grid_close);
            Grid.SetRow(grid_close, 3);

            // The separator shares row 3 with grid_close and is bottom-aligned, so it draws a line
            // under the close choice.
            Separator separator = new Separator
            {
                VerticalAlignment = VerticalAlignment.Bottom,
            };

            Grid.SetRow(separator, 3);
            grid_control_container_left.Children.Add(separator);

            //open actions
            gridOpen = new Grid();
            // Start-at-login row: wrapping label on the left, round checkbox in the auto column.
            gridOpen.ColumnDefinitions.Add(new ColumnDefinition());
            gridOpen.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            gridOpen.ColumnDefinitions.Add(new ColumnDefinition());
            gridOpen.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            gridOpen.Margin = new Thickness(20);
            gridOpen.VerticalAlignment = VerticalAlignment.Center;

            textblock_title_open_message = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_open_text"),
                FontWeight = FontWeights.Medium,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap,
                Height = double.NaN,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 10, 0)
            };
            gridOpen.Children.Add(textblock_title_open_message);
            Grid.SetColumn(textblock_title_open_message, 0);

            //-------Checkbox-------//

            checkboxOpen = new CheckBox();
            gridOpen.Children.Add(checkboxOpen);
            // The style is looked up by key in the application resources, so the
            // "RoundCheckBoxStyle" resource has to be defined there.
            checkboxOpen.Style = (System.Windows.Style)Application.Current.Resources["RoundCheckBoxStyle"];

            checkboxOpen.Height = 20;
            checkboxOpen.Width = 20;
            // A checked box means dont_open_activate is true, i.e. the app should not start at
            // login. The state is set before the Checked and Unchecked handlers are attached, so
            // restoring it does not touch the Run key.
            checkboxOpen.IsChecked = softphone.Tools.Inst.GetBoolRegistry("dont_open_activate");
            checkboxOpen.Checked += SettingPanelOthers_Checked;
            checkboxOpen.Unchecked += SettingPanelOthers_Checked;

            Grid.SetColumn(checkboxOpen, 1);

            grid_control_container_left.Children.Add(gridOpen);
            Grid.SetRow(gridOpen, 4);

            //CRM ACTIONS
            rectangle_title_link = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Primary, softphone.UIElementEdit.ColorEdit.Primary, new CornerRadius(3), 1);

            textblock_title_link = new TextBlock
            {
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "title_crm_partner"),
                Margin = new Thickness(20, 0, 5, 0),
                FontSize = 18,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Regular,
                VerticalAlignment = VerticalAlignment.Center
            };


            grid_control_container_left.Children.Add(rectangle_title_link);
            // Row 5 holds the title bar of the CRM partner section, above the Zoho and Fiche rows.
            Grid.SetRow(rectangle_title_link, 5);
            rectangle_title_link.Child = textblock_title_link;

            // zoho

            gridLinkZoho = new Grid();
            // Zoho row: label on the left, enable/disable button wrapped in a border on the right.
            gridLinkZoho.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkZoho.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            gridLinkZoho.ColumnDefinitions.Add(new ColumnDefinition());
            gridLinkZoho.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            gridLinkZoho.Margin = new Thickness(20,20,20,0);
            gridLinkZoho.VerticalAlignment = VerticalAlignment.Center;
            gridLinkZoho.ShowGridLines = softphone.Tools.Inst.showGridLines;

            textblockTitleActivateLinkZoho = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "zoho_phonebridge"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 5)
            };
            gridLinkZoho.Children.Add(textblockTitleActivateLinkZoho);
            Grid.SetColumn(textblockTitleActivateLinkZoho, 0);


            // Created disabled; DeactivateZoho at the end of SetOtherView keeps it disabled and
            // replaces its text.
            buttonLinkZoho = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = Tools.Inst.GetStringDB(Tools.table.language, "enable"),
                Style = (Style)Application.Current.Resources["RoundedButton"],
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                FontWeight = FontWeights.Medium,
                IsEnabled = false,
                Width = 100,
                Height = 30
            };
            buttonLinkZoho.Click += ButtonZoho_Click;

            // The button background is transparent, so this border's fill is the visible colour:
            // Anthracite when off, Primary when on.
            borderZoho = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Anthracite, softphone.UIElementEdit.ColorEdit.Anthracite, new CornerRadius(3), 1);
            borderZoho.Width = 100;
            borderZoho.Height = 30;
            borderZoho.Margin = new Thickness(0, 0, 0, 5);
            borderZoho.Child = buttonLinkZoho;
            gridLinkZoho.Children.Add(borderZoho);
            Grid.SetColumn(borderZoho, 1);

            // Right-aligned container in row 7 for the connection, refresh and update buttons; it
            // stays collapsed until the Zoho link is enabled or restored as enabled.
            stackpanel_bottom = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(20, 0, 20, 20),
            };

            grid_control_container_left.Children.Add(stackpanel_bottom);
            Grid.SetRow(stackpanel_bottom, 7);

            // Shares row 7 with stackpanel_bottom; the label is left-aligned and the buttons are
            // right-aligned, so both fit on the same row.
            connectionZohoLabel = new TextBlock
            {
                Foreground = Brushes.Green,
                HorizontalAlignment= HorizontalAlignment.Left,
                VerticalAlignment= VerticalAlignment.Top,
                FontWeight = FontWeights.Medium,
                Margin = new Thickness(20, 0, 20, 20)
        };

            grid_control_container_left.Children.Add(connectionZohoLabel);
            Grid.SetRow(connectionZohoLabel, 7);

            // The connection button opens the stored verification URL and then reveals the refresh
            // button.
            buttonLinkZohoValidation = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["RoundedButton"],
                Content = Tools.Inst.GetStringDB(Tools.table.language, "connection"),
                Width = 100,
                Height = 30,
                Background = Brushes.Transparent,
                FontWeight = FontWeights.Medium,
                BorderBrush = Brushes.Transparent
            };

            buttonLinkZohoValidation.Click += ButtonLinkZohoValidation_Click;

            buttonLinkZohoValidation.Margin = new Thickness(0, 0, 10, 0);
            // Each row-7 button sits in its own border; collapsing the border hides the button
            // with it.
            borderValidationZoho = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Anthracite, softphone.UIElementEdit.ColorEdit.Anthracite, new CornerRadius(3), 1);
            borderValidationZoho.Width = 100;
            borderValidationZoho.Height = 30;
            borderValidationZoho.Margin = new Thickness(15, 0, 0, 0);
            borderValidationZoho.Visibility = Visibility.Collapsed;
            borderValidationZoho.Child = buttonLinkZohoValidation;
            stackpanel_bottom.Children.Add(borderValidationZoho);

            // The refresh button asks Zoho.Inst for a token and enables the integration; see
            // ButtonLinkZohoRefresh_Click.
            buttonLinkZohoRefresh = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["RoundedButton"],
                FontWeight = FontWeights.Medium,
                Content = Tools.Inst.GetStringDB(Tools.table.language, "refresh"),
                Width = 100,
                Height = 30,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent
            };

            buttonLinkZohoRefresh.Click += ButtonLinkZohoRefresh_Click;
            
            borderRefreshZoho = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Anthracite, softphone.UIElementEdit.ColorEdit.Anthracite, new CornerRadius(3), 1);
            borderRefreshZoho.Width = 100;
            borderRefreshZoho.Height = 30;
            borderRefreshZoho.Visibility = Visibility.Collapsed;
            borderRefreshZoho.Margin = new Thickness(5, 0, 0, 0);
            borderRefreshZoho.Child = buttonLinkZohoRefresh;
            stackpanel_bottom.Children.Add(borderRefreshZoho);

            // The update button only calls Zoho.Inst.EnableCallControl.
            buttonLinkZohoUpdate = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["RoundedButton"],
                Content = Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_refresh"),
                Width = 100,
                Height = 30,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent
            };

            buttonLinkZohoUpdate.Click += ButtonLinkZohoUpdate_Click;

            borderUpdateZoho = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Anthracite, softphone.UIElementEdit.ColorEdit.Anthracite, new CornerRadius(3), 1);
            borderUpdateZoho.Width = 100;
            borderUpdateZoho.Height = 30;
            borderUpdateZoho.Visibility = Visibility.Collapsed;
            borderUpdateZoho.Margin = new Thickness(5, 0, 0, 0);
            borderUpdateZoho.Child = buttonLinkZohoUpdate;
            stackpanel_bottom.Children.Add(borderUpdateZoho);

            grid_control_container_left.Children.Add(gridLinkZoho);
            // Row 6 holds the Zoho row; its status label and buttons were placed in row 7 above.
            Grid.SetRow(gridLinkZoho, 6);

            // ACTIVATE FICHE

            grid_link_activate = new Grid();
            // Fiche toggle row; its button controls whether the type, number format and URL rows
            // are shown.
            grid_link_activate.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_activate.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            grid_link_activate.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_activate.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            grid_link_activate.Margin = new Thickness(20,20,20,0);
            grid_link_activate.VerticalAlignment = VerticalAlignment.Center;

            textblock_title_activate_link = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_link_title"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Top,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Margin = new Thickness(0, 0, 10, 0)
            };
            grid_link_activate.Children.Add(textblock_title_activate_link);
            Grid.SetColumn(textblock_title_activate_link, 0);

            // The button's text and the colour of its border show the current Fiche state; both
            // are set during restore and by ButtonFiche_Click.
            buttonLinkFiche = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = Tools.Inst.GetStringDB(Tools.table.language, "enable"),
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                Style = (Style)Application.Current.Resources["RoundedButton"],
                FontWeight = FontWeights.Medium,
                Width = 100,
                Height = 30
            };
            buttonLinkFiche.Click += ButtonFiche_Click;


            borderFiche = new BorderRadius().GetCustomBorder(softphone.UIElementEdit.ColorEdit.Anthracite, softphone.UIElementEdit.ColorEdit.Anthracite, new CornerRadius(3), 1);
            borderFiche.Width = 100;
            borderFiche.Height = 30;
            borderFiche.Child = buttonLinkFiche;
            grid_link_activate.Children.Add(borderFiche);
            Grid.SetColumn(borderFiche, 1);

            grid_control_container_left.Children.Add(grid_link_activate);
            // Row 9 holds the Fiche toggle; rows 10 to 12 hold the settings it reveals.
            Grid.SetRow(grid_link_activate, 9);

            // ACTIONS FICHE
            grid_link_type = new Grid();
            grid_link_type.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_type.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            grid_link_type.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_type.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            grid_link_type.Margin = new Thickness(20,20,20,0);
            grid_link_type.VerticalAlignment = VerticalAlignment.Center;

            textblock_title_type_link = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "title_type_link"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Margin = new Thickness(0, 0, 10, 0)
            };
            grid_link_type.Children.Add(textblock_title_type_link);
            Grid.SetColumn(textblock_title_type_link, 0);

            // Position gives the value stored as link_type: 0 incoming only, 1 outgoing only, 2
            // incoming and outgoing.
            list_combo_all_type = new List<string>()
            {
              softphone.Tools.Inst.GetStringDB(Tools.table.language, "incoming_only"),
              softphone.Tools.Inst.GetStringDB(Tools.table.language, "outgoing_only"),
              softphone.Tools.Inst.GetStringDB(Tools.table.language, "incoming_outgoing")
            };

            combobox_type = new softphone.UIElementEdit.ComboBoxEdit
            {
                ItemsSource = list_combo_all_type,
            };

            // Attached before the restore below, so setting SelectedIndex there runs this handler
            // and stores the index again; a stored -1 thus comes back as 0.
            combobox_type.SelectionChanged += SettingPanelOthers_SelectionChangedType;

            grid_link_type.Children.Add(combobox_type);
            Grid.SetColumn(combobox_type, 1);

            grid_control_container_left.Children.Add(grid_link_type);
            Grid.SetRow(grid_link_type, 10);

            GridLinkFormatNumber = new Grid();
            GridLinkFormatNumber.ColumnDefinitions.Add(new ColumnDefinition());
            GridLinkFormatNumber.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            GridLinkFormatNumber.ColumnDefinitions.Add(new ColumnDefinition());
            GridLinkFormatNumber.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Auto);
            GridLinkFormatNumber.Margin = new Thickness(20,20,20,0);
            GridLinkFormatNumber.VerticalAlignment = VerticalAlignment.Center;

            textblock_title_type_number = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "title_type_number"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Margin = new Thickness(0, 0, 10, 0)
            };
            GridLinkFormatNumber.Children.Add(textblock_title_type_number);
            Grid.SetColumn(textblock_title_type_number, 0);

            // Position gives the value stored as link_format_number: 0 national, 1 international.
            listAllFormatNumber = new List<string>()
            {
              softphone.Tools.Inst.GetStringDB(Tools.table.language, "number_national"),
              softphone.Tools.Inst.GetStringDB(Tools.table.language, "number_international")
            };

            comboBoxFormatNumber = new softphone.UIElementEdit.ComboBoxEdit
            {
                ItemsSource = listAllFormatNumber
            };

            comboBoxFormatNumber.SelectionChanged += SettingPanelOthers_SelectionChangedNumber;

            GridLinkFormatNumber.Children.Add(comboBoxFormatNumber);
            Grid.SetColumn(comboBoxFormatNumber, 1);

            grid_control_container_left.Children.Add(GridLinkFormatNumber);
            Grid.SetRow(GridLinkFormatNumber, 11);


            // The label and info button take 30% of the width and the URL box takes 70%.
            grid_link_url = new Grid();
            grid_link_url.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_url.ColumnDefinitions.Last().Width = new GridLength(0.3, GridUnitType.Star);
            grid_link_url.ColumnDefinitions.Add(new ColumnDefinition());
            grid_link_url.ColumnDefinitions.Last().Width = new GridLength(0.7, GridUnitType.Star);
            grid_link_url.Margin = new Thickness(20,10,20,0);
            grid_link_url.VerticalAlignment = VerticalAlignment.Center;


            var stackpanelLeft = new StackPanel {Orientation = Orientation.Horizontal};

            textblock_title_link_url = new TextBlock
            {
                FontSize = softphone.Tools.Inst.GetDoubleDB("forward_setting_panel_text_block_subtitle_font_size"),
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_link_text"),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Margin = new Thickness(0, 0, 10, 0)
            };

            // The information button opens _informationPopUp through ShowInformationPopup.
            var informationInfoBtn = new ButtonImage("info", "Information", ShowInformationPopup, this , 25);

            stackpanelLeft.Children.Add(textblock_title_link_url);
            stackpanelLeft.Children.Add(informationInfoBtn.ViewBoxContent);
            grid_link_url.Children.Add(stackpanelLeft);
            Grid.SetColumn(stackpanelLeft, 0);

            // Filled with the stored link_url; a new value is checked and stored only when the box
            // loses focus.
            textBoxUrl = new softphone.UIElementEdit.TextBoxEdit
            {
                FontSize = 15,
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Top,
                Text = softphone.Tools.Inst.GetStrRegistry("link_url"),
                Foreground = Brushes.Black,
                BorderBrush = softphone.UIElementEdit.ColorEdit.Beige,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(),
            };

            // controle de l'input url
            textBoxUrl.LostFocus += SettingPanelOthers_LostFocus;



            grid_link_url.Children.Add(textBoxUrl);
            Grid.SetColumn(textBoxUrl, 1);

            var LinkTextComment = new TextBlock
            {
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_link_protoc_text"),
                FontWeight = FontWeights.Medium,
                TextWrapping = TextWrapping.WrapWithOverflow,
                VerticalAlignment = VerticalAlignment.Top,
                FontSize = 14
            };
            grid_control_container_left.Children.Add(grid_link_url);
            // Row 12 holds the URL row, the last of the three rows revealed by the Fiche toggle.
            Grid.SetRow(grid_link_url, 12);


            // Restores the Fiche section from link_activate. The stored doubles are truncated to
            // int, and -1 is mapped to 0; for example 2.0 selects "incoming and outgoing", while
            // -1.0 selects "incoming only".
            if (softphone.Tools.Inst.GetBoolRegistry("link_activate"))
            {
                grid_link_url.Visibility = Visibility.Visible;
                grid_link_type.Visibility = Visibility.Visible;
                GridLinkFormatNumber.Visibility = Visibility.Visible;
                isFicheActivated = true;
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Primary;
                buttonLinkFiche.Foreground = Brushes.White;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "disable");
                int LinkFormat_combo = (int)softphone.Tools.Inst.GetDoubleRegistry("link_type");
                if(LinkFormat_combo == -1)
                {
                    LinkFormat_combo = 0;
                }
                combobox_type.SelectedIndex = LinkFormat_combo;

                int LinkFomatNumber_combo = (int)softphone.Tools.Inst.GetDoubleRegistry("link_format_number");
                if (LinkFomatNumber_combo == -1)
                {
                    LinkFomatNumber_combo = 0;
                }
                comboBoxFormatNumber.SelectedIndex = LinkFomatNumber_combo;
            }
            else
            {
                // The three Fiche rows stay collapsed and the button offers to enable the link.
                isFicheActivated = false;
                grid_link_url.Visibility = Visibility.Collapsed;
                grid_link_type.Visibility = Visibility.Collapsed;
                GridLinkFormatNumber.Visibility = Visibility.Collapsed;
                isFicheActivated = false;
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
                buttonLinkFiche.Foreground = Brushes.Black;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
            }

            // The Zoho link counts as enabled only if zoho_activate is set and a non-blank access
            // token is stored. If the flag is set without a token, the flag is cleared. With a
            // token, the row is styled as connected and Zoho.Inst is asked to initialize its
            // refresh timer.
            if (softphone.Tools.Inst.GetBoolRegistry("zoho_activate"))
            {
                if(string.IsNullOrWhiteSpace(softphone.Tools.Inst.GetStrRegistry("access_token_zoho")))
                {
                    isZohoActivated = false;
                    softphone.Tools.Inst.SetRegistry("zoho_activate", false);
                }
                else
                {
                    isZohoActivated = true;
                    borderZoho.Background = softphone.UIElementEdit.ColorEdit.Primary;
                    buttonLinkZoho.Foreground = Brushes.White;
                    buttonLinkZoho.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "desactivate");
                    connectionZohoLabel.Visibility = Visibility.Visible;
                    connectionZohoLabel.Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "connection_status_connected");
                    stackpanel_bottom.Visibility = Visibility.Visible;
                    softphone.Sources.Zoho.Inst.InitializeRefreshZohoTimer();
                }
                // Whatever the restored state, the connection, refresh and update buttons start
                // hidden; only the Zoho click handlers show them.
                borderRefreshZoho.Visibility = Visibility.Collapsed;
                borderUpdateZoho.Visibility = Visibility.Collapsed;
                borderValidationZoho.Visibility = Visibility.Collapsed;
            }
            else
            {
                isZohoActivated = false;
                borderZoho.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
                buttonLinkZoho.Foreground = Brushes.Black;
                buttonLinkZoho.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
                connectionZohoLabel.Visibility = Visibility.Collapsed;
                borderRefreshZoho.Visibility = Visibility.Collapsed;
                borderUpdateZoho.Visibility = Visibility.Collapsed;
                borderValidationZoho.Visibility = Visibility.Collapsed;
            }

            // Bottom-aligned in the Star row 13, so the save button and the version text sit at
            // the foot of the page.
            StackPanel stackpanel_save = new StackPanel
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 20, 0, 20),
            };

            grid_control_container_left.Children.Add(stackpanel_save);
            Grid.SetRow(stackpanel_save, 13);

            // The save button starts collapsed; its handler only shows the success popup, because
            // each setting is already saved by its own handler.
            button_save = new Button
            {
                Style = (Style)Application.Current.Resources["RoundedButton"],
                Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_forward_button_save"),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Medium,
                Background = softphone.UIElementEdit.ColorEdit.Primary,
                Width = 150,
                Height = 40,
                FontSize = 18,
                Visibility = Visibility.Collapsed
            };

            button_save.Click += BtnSave_Click;
            stackpanel_save.Children.Add(button_save);
            
            Border borderVersion = new Border
            {
                VerticalAlignment = VerticalAlignment.Bottom,
            };

            // Text is the localized label, " : ", then the version value read from the user_param
            // table.
            textVersion = new TextBlock
            {
                Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "title_version") + " : " + softphone.Tools.Inst.GetStringDB(Tools.table.user_param, "version"),
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0,7,0,0),
                FontSize = 16
            };
            borderVersion.Child = textVersion;
            stackpanel_save.Children.Add(borderVersion);

            // Runs after the Zoho restore, so the Zoho button always ends disabled with the fixed
            // text set there. The border colour and the label visibility keep their restored
            // state.
            DeactivateZoho();
        }

        /// <summary>
        /// Disables the Zoho toggle button, sets its fixed text and the "Montserrat" font resource,
        /// and gives it a dark gray background on top of its border.
        /// </summary>
        void DeactivateZoho()
        {
            buttonLinkZoho.IsEnabled = false;
            buttonLinkZoho.Content = "Désactivé";
            buttonLinkZoho.FontFamily = (FontFamily)Application.Current.Resources["Montserrat"];
            buttonLinkZoho.Background = Brushes.DarkGray;
        }

        private void SettingPanelOthers_LostFocus(object sender, RoutedEventArgs e)
        {
            string newLink = textBoxUrl.Text.Trim();
            if (!string.IsNullOrWhiteSpace(newLink) && !newLink.StartsWith("https://") && !newLink.StartsWith("http://"))
            {
                Tools.Inst.GetPopupMessage.Show("Problème d'enregistrement", "Votre url n'a pas la bonne forme", false);
                return;
            }
            Tools.Inst.SetRegistry("link_url", newLink);
        }

        /// <summary>
        /// Handles both Checked and Unchecked. Checking stores dont_open_activate as true and
        /// removes both the old and the current app name from the per-user Run key. Unchecking
        /// stores false, removes the old name and writes the current name pointing at the running
        /// executable, so Windows starts the app at login.
        /// </summary>
        void SettingPanelOthers_Checked(object sender, RoutedEventArgs e)
        {
            if (checkboxOpen.IsChecked.Value)
            {
                softphone.Tools.Inst.SetRegistry("dont_open_activate", true);
                using RegistryKey myKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // OpenSubKey opens the key writable and returns null when it does not exist; the
                // using declaration disposes the key when the branch ends.
                if (myKey.GetValue(softphone.Tools.OldAppName) != null)
                {
                    myKey.DeleteValue(softphone.Tools.OldAppName);
                }
                if (myKey.GetValue(softphone.Tools.AppName) != null)
                {
                    myKey.DeleteValue(softphone.Tools.AppName);
                }
            }
            else
            {
                softphone.Tools.Inst.SetRegistry("dont_open_activate", false);
                using RegistryKey myKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // The entry under OldAppName is removed in both branches, so only the entry under
                // AppName can remain.
                if (myKey.GetValue(softphone.Tools.OldAppName) != null)
                {
                    myKey.DeleteValue(softphone.Tools.OldAppName);
                }

                // MainModule.FileName is the full path of the running executable, written as the
                // Run value that Windows launches at login.
                myKey.SetValue(softphone.Tools.AppName, Process.GetCurrentProcess().MainModule.FileName.ToString());
            }
        }

        /// <summary>
        /// Stores the index as a double; a cleared selection would be stored as -1.0, which the
        /// restore code maps back to index 0.
        /// </summary>
        private void SettingPanelOthers_SelectionChangedNumber(object sender, SelectionChangedEventArgs e)
        {
            if(comboBoxFormatNumber != null)
            {
                Tools.Inst.SetRegistry("link_format_number", (double)comboBoxFormatNumber.SelectedIndex);
            }
        }

        /// <summary>
        /// Same pattern for link_type: the selected index is stored as a double, and -1 is read
        /// back as 0.
        /// </summary>
        private void SettingPanelOthers_SelectionChangedType(object sender, SelectionChangedEventArgs e)
        {
            if(combobox_type != null)
            {
                Tools.Inst.SetRegistry("link_type", (double)combobox_type.SelectedIndex);
            }
        }

        /// <summary>
        /// The tag from the image button is ignored; the popup is simply shown.
        /// </summary>
        private void ShowInformationPopup(object tag)
        {
            _informationPopUp.Show();
        }

        /// <summary>
        /// Opens the stored verification URL through the shell, so the default handler for that URL
        /// opens it, and then shows the refresh button.
        /// </summary>
        private void ButtonLinkZohoValidation_Click(object sender, RoutedEventArgs e)
        {
            string link = Tools.Inst.GetStrRegistry("verification_url_zoho");

            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });

            borderRefreshZoho.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Public so callers outside the panel can show the connected state: the label says
        /// connected, and the connection and refresh buttons are hidden. The update button keeps
        /// its current visibility.
        /// </summary>
        public void ButtonsZohoConnected()
        {
            connectionZohoLabel.Visibility = Visibility.Visible;
            connectionZohoLabel.Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "connection_status_connected");
            borderRefreshZoho.Visibility = Visibility.Collapsed;
            borderValidationZoho.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the status label and the connection and refresh buttons, leaving the update button
        /// and the toggle styling as they are.
        /// </summary>
        public void ButtonsZohoNotConnected()
        {
            connectionZohoLabel.Visibility = Visibility.Collapsed;
            borderRefreshZoho.Visibility = Visibility.Collapsed;
            borderValidationZoho.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Async void event handler. Refreshes the token through Zoho.Inst; a blank result changes
        /// nothing. Otherwise, if EnableIntegration returns true, the row shows connected and
        /// TimerRefreshZoho is stopped. If it returns false, the toggle is marked inactive and
        /// restyled as off.
        /// </summary>
        private async void ButtonLinkZohoRefresh_Click(object sender, RoutedEventArgs e)
        {
            string accessToken = await softphone.Sources.Zoho.Inst.RefreshValidateZoho();

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                if(await softphone.Sources.Zoho.Inst.EnableIntegration())
                {
                    ButtonsZohoConnected();
                    softphone.Sources.Zoho.Inst.TimerRefreshZoho.Stop();
                }
                else
                {
                    isZohoActivated = false;
                    ButtonsZohoNotConnected();
                    NotActivatedButtonLinkZoho();
                }
                
            }
        }

        /// <summary>
        /// Passes the click straight to Zoho.Inst.EnableCallControl without changing the panel.
        /// </summary>
        private void ButtonLinkZohoUpdate_Click(object sender, RoutedEventArgs e)
        {
            softphone.Sources.Zoho.Inst.EnableCallControl();
        }


        /// <summary>
        /// Switches the Fiche link. The branch is chosen from the state before the click, the
        /// link_activate flag is written, the button is restyled, and the three Fiche rows are
        /// shown or collapsed.
        /// </summary>
        void ButtonFiche_Click(object sender, RoutedEventArgs e)
        {
            if (isFicheActivated)
            {
                Tools.Inst.SetRegistry("link_activate", false);
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
                buttonLinkFiche.Foreground = Brushes.Black;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
                grid_link_url.Visibility = Visibility.Collapsed;
                grid_link_type.Visibility = Visibility.Collapsed;
                GridLinkFormatNumber.Visibility = Visibility.Collapsed;
            }
            else
            {
                Tools.Inst.SetRegistry("link_activate", true);
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Primary;
                buttonLinkFiche.Foreground = Brushes.White;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "disable");
                grid_link_url.Visibility = Visibility.Visible; 
                grid_link_type.Visibility= Visibility.Visible;
                GridLinkFormatNumber.Visibility = Visibility.Visible;
            }
            // The flip has to come after the branch; flipping first would run the wrong branch.
            isFicheActivated = !isFicheActivated;
        }

        /// <summary>
        /// Off look for the Zoho toggle: Anthracite border, black text, "enable" label and hidden
        /// status label.
        /// </summary>
        public void NotActivatedButtonLinkZoho()
        {
            borderZoho.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
            buttonLinkZoho.Foreground = Brushes.Black;
            buttonLinkZoho.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
            connectionZohoLabel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On look for the Zoho toggle: Primary border and white text. The status label and the
        /// row-7 buttons are left to the caller.
        /// </summary>
        public void ActivatedButtonLinkZoho()
        {
            borderZoho.Background = softphone.UIElementEdit.ColorEdit.Primary;
            buttonLinkZoho.Foreground = Brushes.White;
            buttonLinkZoho.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "disable");
        }

        /// <summary>
        /// When on, disables click-to-dial and the integration, hides the row-7 controls, clears
        /// the stored flag and both tokens. When off, stores the flag, starts RunPhonebridgeAsync
        /// without awaiting it, and shows "not connected" with the connection button. The state
        /// field is flipped afterwards.
        /// </summary>
        private void ButtonZoho_Click(object sender, RoutedEventArgs e)
        {
            if (isZohoActivated)
            {
                NotActivatedButtonLinkZoho();
                borderRefreshZoho.Visibility = Visibility.Collapsed;
                borderUpdateZoho.Visibility= Visibility.Collapsed;
                borderValidationZoho.Visibility = Visibility.Collapsed;
                stackpanel_bottom.Visibility = Visibility.Collapsed;
                softphone.Sources.Zoho.Inst.DisableClickToDial();
                softphone.Sources.Zoho.Inst.DisableIntegration();
                softphone.Tools.Inst.SetRegistry("zoho_activate", false);
                softphone.Tools.Inst.SetRegistry("access_token_zoho", "");
                softphone.Tools.Inst.SetRegistry("refresh_token_zoho", "");
            }
            else
            {
                softphone.Tools.Inst.SetRegistry("zoho_activate", true);
                softphone.Sources.Zoho.Inst.RunPhonebridgeAsync();
                ActivatedButtonLinkZoho();
                connectionZohoLabel.Text = softphone.Tools.Inst.GetStringDB(Tools.table.language, "connection_status_not_connected");
                connectionZohoLabel.Visibility = Visibility.Visible;
                borderValidationZoho.Visibility = Visibility.Visible;
                stackpanel_bottom.Visibility = Visibility.Visible;
            }
            // Flipped after either branch, so the next click takes the other branch.
            isZohoActivated = !isZohoActivated;
        }

        /// <summary>
        /// Only shows the success popup; no values are written here.
        /// </summary>
        void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            softphone.Tools.Inst.GetPopupMessage.Show(softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_forward_error_success_title"), softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_forward_error_success_message"), false);
        }

        /// <summary>
        /// Wired to grid_ringing.LostMouseCapture; it stops the ringer preview and restores the
        /// play button.
        /// </summary>
        void ComboBoxClose_LostFocus(object sender, RoutedEventArgs e)
        {
            Stop(null);
        }

        /// <summary>
        /// Plays the selected ringer by appending ".wav" to the combo text, so "Ordinateur" plays
        /// "Ordinateur.wav", and then swaps the play button for the stop button.
        /// </summary>
        public void Play(object tag)
        {
            Sources.Calls.IncomingCallRinger.StartRinging_file(combobox_ringing.Text + ".wav");

            gp_btn_two_stop.StackPanel.Visibility = Visibility.Visible;
            gp_btn_two.StackPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops playback and shows play again. The null checks matter because the ringer combo's
        /// SelectionChanged handler calls Stop and is attached before gp_btn_two and
        /// gp_btn_two_stop are created.
        /// </summary>
        public void Stop(object tag)
        {
            Sources.Calls.IncomingCallRinger.StopRinging_file();

            if (gp_btn_two_stop != null)
            {
                gp_btn_two_stop.StackPanel.Visibility = Visibility.Collapsed;
            }

            if (gp_btn_two != null)
            {
                gp_btn_two.StackPanel.Visibility = Visibility.Visible;
            }
        }

        private void Combo_close_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares the selected label with the localized taskbar text; any other selection,
            // including the exit label, makes MainWindow use "exit".
            if (combobox_close.SelectedValue.Equals(softphone.Tools.Inst.GetStringDB(Tools.table.language, "setting_close_taskbar")))
            {
                (App.Current.MainWindow as MainWindow).EditClosing("taskbar"); 
            }
            else
            {
                (App.Current.MainWindow as MainWindow).EditClosing("exit"); 
            }
        }

        /// <summary>
        /// Stops any preview first, so a running sound does not continue after the choice changes,
        /// then stores the selected file name as selected_ringer; a missing selection stores null.
        /// </summary>
        private void Combo_ringing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Stop(null);
            if(sender != null)
            Tools.Inst.SetRegistry("selected_ringer", (sender as ComboBox).SelectedItem as string);
        }

        /// <summary>
        /// Re-syncs a panel that already exists with the stored flags. Zoho is only reset when
        /// zoho_activate is off; when it is on, the current look is kept. The Fiche section is
        /// restored as in SetOtherView, except that a -1 number format is also written back as 0.
        /// DeactivateZoho runs last.
        /// </summary>
        public void Focus()
        {
            if (!softphone.Tools.Inst.GetBoolRegistry("zoho_activate"))
            {
                isZohoActivated = false;
                borderZoho.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
                buttonLinkZoho.Foreground = Brushes.Black;
                buttonLinkZoho.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
                connectionZohoLabel.Visibility = Visibility.Collapsed;
                borderRefreshZoho.Visibility = Visibility.Collapsed;
                borderUpdateZoho.Visibility = Visibility.Collapsed;
                borderValidationZoho.Visibility = Visibility.Collapsed;
            }

            if (softphone.Tools.Inst.GetBoolRegistry("link_activate"))
            {
                grid_link_url.Visibility = Visibility.Visible;
                grid_link_type.Visibility = Visibility.Visible;
                GridLinkFormatNumber.Visibility = Visibility.Visible;
                isFicheActivated = true;
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Primary;
                buttonLinkFiche.Foreground = Brushes.White;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "disable");
                int LinkFormat_combo = (int)softphone.Tools.Inst.GetDoubleRegistry("link_type");
                if (LinkFormat_combo == -1)
                {
                    LinkFormat_combo = 0;
                }
                combobox_type.SelectedIndex = LinkFormat_combo;

                // Unlike link_type, a -1 format number is corrected in storage here as well as in
                // the combo box.
                int LinkFormatNumber_combo = (int)softphone.Tools.Inst.GetDoubleRegistry("link_format_number");
                if (LinkFormatNumber_combo == -1)
                {
                    LinkFormatNumber_combo = 0;
                    Tools.Inst.SetRegistry("link_format_number", 0d);
                }
                comboBoxFormatNumber.SelectedIndex = LinkFormatNumber_combo;

            }
            else
            {
                isFicheActivated = false;
                grid_link_url.Visibility = Visibility.Collapsed;
                grid_link_type.Visibility = Visibility.Collapsed;
                GridLinkFormatNumber.Visibility = Visibility.Collapsed;
                isFicheActivated = false;
                borderFiche.Background = softphone.UIElementEdit.ColorEdit.Anthracite;
                buttonLinkFiche.Foreground = Brushes.Black;
                buttonLinkFiche.Content = softphone.Tools.Inst.GetStringDB(Tools.table.language, "enable");
            }
            DeactivateZoho();
        }
    }
}
