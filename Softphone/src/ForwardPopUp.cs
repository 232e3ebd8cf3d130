/*
 * Builds, in code, a popup for choosing audio output and input devices, placed inside the
 * GridContent supplied by the PopUpGeneric base. The constructor first creates every control in
 * InitializeControls, then SetControls nests them into grids, wires the button and hover handlers
 * and calls Resize to scale sizes by the zoom factor. Show reloads both device lists from Amsip on
 * each opening and preselects entries from the registry values "sound_out" and "sound_in", falling
 * back to the default device. Cancel and OK both hide the popup. OK also clears the error line and
 * reports any exception from those steps in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using log4net;
using jalnorel;

using static Softphone.Sources.Calls.ManagePanel;

namespace softphone
{
    /// <summary>
    /// Popup built on PopUpGeneric; all fields below are null until InitializeControls runs, and
    /// SetControls relies on them existing.
    /// </summary>
    class ForwardPopUp : PopUpGeneric
    {
        // objets graphiques
        //------------------
        private Grid grid_form;
        /// <summary>
        /// Body of the form, placed in row 1 of grid_form; its rows hold the output chooser (0),
        /// input chooser (1), error text (3) and buttons (4).
        /// </summary>
        private Grid grid_user_info;
        private StackPanel stackPanelForm;
        private Grid grid_line_1;
        private Grid grid_line_2;
        private Rectangle rectangleTitle;
        private TextBlock textBlockAddContact;
        private TextBlock textBlockAudioOut;
        private ComboBox comboBoxAudioOut;
        private TextBlock textBlockAudioIn;
        private ComboBox comboBoxAudioIn;
        private TextBlock textBlockError;
        private StackPanel stackPanelButton;
        private Button buttonOK;
        private Button buttonCancel;
        /// <summary>
        /// Only instantiates the controls; no property is set here, so SetControls must follow or
        /// the popup stays empty.
        /// </summary>
        public void InitializeControls()
        {
            //----------------
            // object creation
            //----------------
            grid_form = new Grid();
            grid_user_info = new Grid();
            stackPanelForm = new StackPanel();
            grid_line_1 = new Grid();
            grid_line_2 = new Grid();
            rectangleTitle = new Rectangle();
            textBlockAddContact = new TextBlock();
            textBlockAudioOut = new TextBlock();
            comboBoxAudioOut = new ComboBox();
            textBlockAudioIn = new TextBlock();
            comboBoxAudioIn = new ComboBox();
            textBlockError = new TextBlock();
            stackPanelButton = new StackPanel();
            buttonOK = new Button();
            buttonCancel = new Button();
        }
        /// <summary>
        /// Lays out the control tree: grid_form has a title row and a body row, and the body is
        /// grid_user_info with one child per row. It ends by attaching grid_form to GridContent and
        /// calling Resize, so every control must already exist.
        /// </summary>
        public void SetControls()
        {
            //----------------
            //--- set grids  ---
            //----------------
            grid_form.Background = UIElementEdit.ColorEdit.Beige;
            grid_form.RowDefinitions.Add(new());
            // Star heights 0.2 and 1.0 share the height in a 1:5 ratio, so with a 400 px content
            // height the title row gets about 67 px and the 60 px white rectangle fits inside it.
            grid_form.RowDefinitions.Last().Height = new GridLength(0.2, GridUnitType.Star);
            grid_form.RowDefinitions.Add(new());
            grid_form.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Star);

            rectangleTitle.Fill = System.Windows.Media.Brushes.White;
            rectangleTitle.Height = 60;
            Grid.SetRow(rectangleTitle, 0);
            grid_form.Children.Add(rectangleTitle);

            // Title text is looked up by key in the language table, so the shown wording depends
            // on the configured language.
            textBlockAddContact.Text = Tools.Inst.GetStringDB(Tools.table.language, "audio_setting_title");
            textBlockAddContact.Foreground = UIElementEdit.ColorEdit.Primary;
            textBlockAddContact.FontWeight = FontWeights.Medium;
            textBlockAddContact.VerticalAlignment = VerticalAlignment.Bottom;
            textBlockAddContact.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textBlockAddContact, 0);
            grid_form.Children.Add(textBlockAddContact);

            //--------------
            //--- Set grid user info  ---
            //--------------
            grid_user_info.RowDefinitions.Add(new());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);

            grid_user_info.RowDefinitions.Add(new());
            // With GridUnitType.Auto the numeric value is ignored by WPF; the row sizes to its
            // content, here the error text.
            grid_user_info.RowDefinitions.Last().Height = new GridLength(0.13, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new());
            grid_user_info.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);

            grid_user_info.Background = UIElementEdit.ColorEdit.Beige;
            grid_user_info.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);

            stackPanelForm.Background = UIElementEdit.ColorEdit.Beige;
            stackPanelForm.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(stackPanelForm, 0);

            // 1st audio output device choice
            grid_line_1.RowDefinitions.Add(new());
            grid_line_1.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);
            grid_line_1.RowDefinitions.Add(new());
            // The label row sizes to its text, and the combo box row takes the remaining space of
            // this line grid.
            grid_line_1.RowDefinitions.Last().Height = new GridLength(13.0, GridUnitType.Star);

            textBlockAudioOut.Text = Tools.Inst.GetStringDB(Tools.table.language, "output_device_choices");
            textBlockAudioOut.Margin = new Thickness(10, 10, 0, 0);
            textBlockAudioOut.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_1.Children.Add(textBlockAudioOut);
            Grid.SetRow(textBlockAudioOut, 0);

            // Initial list and first-item selection; Show replaces both the source and the
            // selection before the popup is displayed.
            comboBoxAudioOut.ItemsSource = Amsip.GetListSoundOut();
            comboBoxAudioOut.SelectedIndex = 0;
            comboBoxAudioOut.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            comboBoxAudioOut.Margin = new Thickness(10, 10, 0, 5);
            grid_line_1.Children.Add(comboBoxAudioOut);
            Grid.SetRow(comboBoxAudioOut, 1);

            Grid.SetRow(grid_line_1, 0);
            grid_user_info.Children.Add(grid_line_1);

            // 2nd audio input device choice
            grid_line_2.RowDefinitions.Add(new());
            grid_line_2.RowDefinitions.Last().Height = new GridLength(1.0, GridUnitType.Auto);
            grid_line_2.RowDefinitions.Add(new());
            grid_line_2.RowDefinitions.Last().Height = new GridLength(13.0, GridUnitType.Star);

            textBlockAudioIn.Text = Tools.Inst.GetStringDB(Tools.table.language, "input_device_choices");
            textBlockAudioIn.Margin = new Thickness(10, 10, 0, 0);
            textBlockAudioIn.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_2.Children.Add(textBlockAudioIn);
            Grid.SetRow(textBlockAudioIn, 0);

            comboBoxAudioIn.ItemsSource = Amsip.GetListSoundIn();
            comboBoxAudioIn.SelectedIndex = 0;
            comboBoxAudioIn.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            comboBoxAudioIn.Margin = new Thickness(10, 10, 0, 5);
            grid_line_2.Children.Add(comboBoxAudioIn);
            Grid.SetRow(comboBoxAudioIn, 1);

            Grid.SetRow(grid_line_2, 1);
            grid_user_info.Children.Add(grid_line_2);

            //******************
            //*** ERROR TEXT ***
            //******************
            textBlockError.Foreground = UIElementEdit.ColorEdit.Red;
            // This size uses the style table explicitly, but Resize overwrites it with the zoomed
            // value of the same key.
            textBlockError.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textBlockError.Margin = new Thickness(10, 5, 10, 10);
            textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            // Hidden rather than Collapsed keeps row 3's space reserved, so the buttons do not
            // move when a message appears.
            textBlockError.Visibility = Visibility.Hidden;
            textBlockError.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockError, 3);
            grid_user_info.Children.Add(textBlockError);

            //********************
            //*** Buttons Panel ***
            //********************
            stackPanelButton.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanelButton.Orientation = Orientation.Horizontal;
            stackPanelButton.Background = UIElementEdit.ColorEdit.Anthracite;
            stackPanelButton.Margin = new Thickness(10, 30, 10, 10);
            // The later Beige assignment is the background that holds; the Anthracite one above is
            // replaced.
            stackPanelButton.Background = UIElementEdit.ColorEdit.Beige;
            // cancel button:
            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, "cancel");
            // The configured width set a few lines below replaces this value.
            buttonCancel.Width = 103;
            buttonCancel.Click += ButtonCancel_Click;
            buttonCancel.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = UIElementEdit.ColorEdit.Red;
            buttonCancel.Cursor = System.Windows.Input.Cursors.Hand;
            buttonCancel.FontWeight = FontWeights.Medium;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            // Cancel is added first, so in the right-aligned horizontal panel it sits to the left
            // of OK.
            stackPanelButton.Children.Add(buttonCancel);
            // OK button
            buttonOK.Content = Tools.Inst.GetStringDB(Tools.table.language, "title_save");
            buttonOK.Width = 120;
            buttonOK.Foreground = Brushes.White;
            buttonOK.Background = UIElementEdit.ColorEdit.Primary;
            buttonOK.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonOK.Style = (Style)Application.Current.Resources["RoundedButton"];
            buttonOK.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonOK.Click += ButtonOK_Click;
            buttonOK.FontWeight = FontWeights.Medium;
            buttonOK.Cursor = System.Windows.Input.Cursors.Hand;
            buttonOK.MouseEnter += ButtonOK_MouseEnter;
            buttonOK.MouseLeave += ButtonOK_MouseLeave;
            stackPanelButton.Children.Add(buttonOK);
            grid_user_info.Children.Add(stackPanelButton);
            // The attached row can be set after adding; the grid reads it at layout time and puts
            // the buttons in row 4.
            Grid.SetRow(stackPanelButton, 4);
            GridContent.Children.Add(grid_form);

            this.GridContent.Background = System.Windows.Media.Brushes.White;
            // Makes GridBackground from the base span four columns and three rows of the grid that
            // holds it.
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);

            // Applies zoom-dependent sizes once at construction; later zoom changes need another
            // Resize call.
            Resize();
        }
        /// <summary>
        /// Hover handlers swap each button between its solid colour and its transparent variant;
        /// enter and leave must stay paired or the colour sticks.
        /// </summary>
        private void ButtonCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            buttonCancel.Background = UIElementEdit.ColorEdit.Red;
        }
        private void ButtonCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            buttonCancel.Background = UIElementEdit.ColorEdit.RedTransparent;
        }
        private void ButtonOK_MouseLeave(object sender, MouseEventArgs e)
        {
            buttonOK.Background = UIElementEdit.ColorEdit.Primary;
        }
        private void ButtonOK_MouseEnter(object sender, MouseEventArgs e)
        {
            buttonOK.Background = UIElementEdit.ColorEdit.PrimaryTransparent;
        }


        // attribut
        //*********
        readonly WindowMessage Message = new(LogManager.GetLogger(typeof(ForwardPopUp)));

        /// <summary>
        /// Order matters: SetControls dereferences every field that InitializeControls creates.
        /// </summary>
        public ForwardPopUp()
        {
            InitializeControls();
            SetControls();
        }
        /// <summary>
        /// The new modifier hides the base Resize, so a call made through a PopUpGeneric reference
        /// runs the base version, not this one.
        /// </summary>
        new
        public void Resize()
        {
            // Height is a fixed 400 scaled by zoom, e.g. zoom 1.5 gives 600; width uses a
            // configured base value with the same scaling.
            GridContent.Height = 400 * Tools.Inst.GetZoom();
            GridContent.Width = Tools.Inst.GetDoubleDB("popup_generic_grid_content_width") * Tools.Inst.GetZoom();

            // Les textBox
            textBlockError.Visibility = Visibility.Visible;
            textBlockError.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();
            textBlockAddContact.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();

        }
        // button cancel 
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides first, then puts the output chooser back on its first entry; the next Show
            // overrides this from the registry anyway.
            Hide();
            comboBoxAudioOut.SelectedIndex = 0;
        }
        /// <summary>
        /// Single place that sets the error text together with its visibility, so the text and the
        /// visibility are always set in the same call.
        /// </summary>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            textBlockError.Text = p_msg;
            textBlockError.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Clears any earlier error and hides the popup. If either step throws, the exception is
        /// logged and its message is shown in the error line.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                SetErrorMessage(string.Empty, false);
                Hide();
            }
            catch (WindowMessage we)
            {
                Message.Error("(ForwardPopup::ButtonOK_Click) JMCMS exception occurend when adding contact : ", we);
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + we.Message, true);
            }
            catch (Exception ex)
            {
                SetErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                Message.Error("(ForwardPopup::ButtonOK_Click) failed to add contact : ", ex);
            }
        }
        /// <summary>
        /// Resets only the output chooser; the input selection is left as is.
        /// </summary>
        public void Clear()
        {
            comboBoxAudioOut.SelectedIndex = 0;
        }
        /// <summary>
        /// Hides the base Show (new modifier), so only calls on a ForwardPopUp reference get this
        /// refresh. Device lists are fetched again on each call so that devices added since the
        /// last opening are listed.
        /// </summary>
        public new void Show()
        {
            // clear the message
            SetErrorMessage(string.Empty, false);
            List<string> soundIn = Amsip.GetListSoundIn();
            List<string> soundOut = Amsip.GetListSoundOut();
            comboBoxAudioIn.ItemsSource = soundIn;
            comboBoxAudioOut.ItemsSource = soundOut;
            // A stored value other than -1 is taken as a list index, e.g. 2.0 selects the third
            // output device. A value of -1 falls through to matching the default device by name.
            double dbIndexOut = Tools.Inst.GetDoubleRegistry("sound_out");
            if (dbIndexOut != -1)
            {
                comboBoxAudioOut.SelectedIndex = (int)dbIndexOut;
            }
            else
            {
                // FindIndex returns -1 when no entry equals the default device name, and
                // SelectedIndex -1 leaves the combo box with no selection.
                comboBoxAudioOut.SelectedIndex = soundOut.FindIndex(p => p == Amsip.GetSoundOut(-1));    // -1 : default sound device
            }
            double dbIndexIn = Tools.Inst.GetDoubleRegistry("sound_in");
            if (dbIndexIn != -1)
            {
                comboBoxAudioIn.SelectedIndex = (int)dbIndexIn;
            }
            else
            {
                comboBoxAudioIn.SelectedIndex = soundIn.FindIndex(p => p == Amsip.GetSoundIn(-1));    // -1 : default sound device
            }
            // GridBackground is made visible only on the transition from hidden to shown; IsShow
            // then records the popup as shown.
            if (IsShow == false)
            {
                GridBackground.Visibility = Visibility.Visible;
            }
            IsShow = true;
        }
    }
}
