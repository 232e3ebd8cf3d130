/*
 * Shows a popup where the user picks the audio output and input devices from the active Windows
 * endpoints that CoreAudio lists. The constructor creates the controls, lays them out and
 * preselects the current default devices. Show rebuilds both lists from the endpoints, preselects
 * the defaults again, and only then attaches the selection handlers. Picking an entry makes that
 * endpoint the default and, on a background thread, stores its position in the matching Amsip
 * device list. The two combo boxes are held in static fields, so every instance of the popup reads
 * and writes the same pair.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using softphone.UIElementEdit;
using Softphone.Sources.UI.Elements;
using CoreAudio;
using WindowMessage = jalnorel.WindowMessage;
using System.Windows.Media;
using System.Windows.Threading;
using static Softphone.Sources.Calls.ManagePanel;
using System.Threading;

namespace softphone
{
    /// <summary>
    /// Built entirely in code. InitializeControls must run before SetControls, because SetControls
    /// only configures and arranges the objects that InitializeControls creates.
    /// </summary>
    public class AudioPopUp : PopUpGeneric
    {
        /// <summary>
        /// Logger for this popup, wrapping the log4net logger of this type. The same WindowMessage
        /// type is also caught as an exception in ButtonOK_Click.
        /// </summary>
        WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(AudioPopUp)));
        private Grid grid_form;
        private Grid grid_user_info;
        private StackPanel stackPanelForm;
        private Grid grid_line_1;
        private Grid grid_line_2;
        private Border rectangle_title;
        private TextBlock textBlockAudioSetting;
        private TextBlock textBlockAudioOut;
        /// <summary>
        /// Static, as is comboBoxAudioIn. Constructing another AudioPopUp replaces the combo box
        /// that every instance's methods and handlers use.
        /// </summary>
        private static ComboBoxEdit comboBoxAudioOut;
        private TextBlock textBlockAudioIn;
        private static ComboBoxEdit comboBoxAudioIn;
        private TextBlock textBlockError;
        private StackPanel stackPanelButton;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Exposes the shared static input combo box. Setting it swaps the control that all
        /// instances use, but does not place the new one in any grid or attach the selection
        /// handler to it.
        /// </summary>
        public ComboBoxEdit ComboboxAudioIn
        {
            get { return comboBoxAudioIn; }
            set { comboBoxAudioIn = value; }
        }

        /// <summary>
        /// Creates each control as a bare object for SetControls to style and place. Calling
        /// SetControls first would hit null fields.
        /// </summary>
        public void InitializeControls()
        {
            grid_form = new Grid();
            grid_user_info = new Grid();
            stackPanelForm = new StackPanel();
            grid_line_1 = new Grid();
            grid_line_2 = new Grid();
            // Only the two top corners are rounded, with radius 10, on the white title band.
            rectangle_title = new BorderRadius().GetCustomBorder(Brushes.White,Brushes.White,new System.Windows.CornerRadius(10,10,0,0), 1);
            textBlockAudioSetting = new TextBlock();
            textBlockAudioOut = new TextBlock();
            comboBoxAudioOut = new ComboBoxEdit
            {
                Style = (System.Windows.Style)System.Windows.Application.Current.Resources["ComboBoxStyleWhite"]
            };
            textBlockAudioIn = new TextBlock();
            comboBoxAudioIn = new ComboBoxEdit
            {
                Style = (System.Windows.Style)System.Windows.Application.Current.Resources["ComboBoxStyleWhite"]
            };
            textBlockError = new TextBlock();
            stackPanelButton = new StackPanel();
            buttonOK = new Button();
            buttonCancel = new Button();
        }

        /// <summary>
        /// Builds the visual tree. grid_form holds the title in row 0 and grid_user_info in row 1.
        /// grid_user_info stacks the output line, the input line, the error text and the button
        /// bar. Texts come from the language table through GetStringDB and sizes come from
        /// GetDoubleDB. It ends with Resize, which scales the popup by the current zoom.
        /// </summary>
        public void SetControls()
        {
            grid_form.Background = ColorEdit.Beige;
            // Rows of 0.2* and 1* split the height in the ratio 0.2 : 1.2, so the title row gets
            // one sixth of it. For 600 pixels, that is 100 for the title and 500 for the form.
            grid_form.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_form.RowDefinitions.Last().Height = new System.Windows.GridLength(0.2, GridUnitType.Star);
            grid_form.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_form.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Star);
            //handle Title of popup
            rectangle_title.Height = 60;
            Grid.SetRow(rectangle_title, 0);
            grid_form.Children.Add(rectangle_title);

            textBlockAudioSetting.Text = Tools.Inst.GetStringDB(Tools.table.language, "audio_setting_title");
            textBlockAudioSetting.Foreground = ColorEdit.Primary;
            textBlockAudioSetting.FontFamily = (System.Windows.Media.FontFamily)System.Windows.Application.Current.Resources["Montserrat"];
            textBlockAudioSetting.FontWeight = System.Windows.FontWeights.Medium;
            textBlockAudioSetting.VerticalAlignment = VerticalAlignment.Center;
            textBlockAudioSetting.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(textBlockAudioSetting, 0);
            grid_form.Children.Add(textBlockAudioSetting);

            // Five rows that all size to their content; with Auto, the number passed does not
            // change the size. Row 0 holds the output device, row 1 the input device, row 2 stays
            // empty, row 3 holds the error text and row 4 the buttons.
            grid_user_info.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new System.Windows.GridLength(0.13, GridUnitType.Auto);
            grid_user_info.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_user_info.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_user_info.Background = ColorEdit.Beige;
            grid_user_info.Margin = new System.Windows.Thickness(20, 0, 10, 0);
            Grid.SetRow(grid_user_info, 1);
            grid_form.Children.Add(grid_user_info);


            stackPanelForm.Background = ColorEdit.Beige;
            stackPanelForm.VerticalAlignment = VerticalAlignment.Top;

            Grid.SetRow(stackPanelForm, 0);

            // The label row sizes to its text, and the combo box goes in the row below it.
            grid_line_1.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_line_1.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_line_1.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_line_1.RowDefinitions.Last().Height = new System.Windows.GridLength(13, GridUnitType.Star);

            textBlockAudioOut.Text = Tools.Inst.GetStringDB(Tools.table.language, "output_device_choices");
            textBlockAudioOut.Margin = new System.Windows.Thickness(10, 10, 0, 0);
            textBlockAudioOut.FontFamily = (System.Windows.Media.FontFamily)System.Windows.Application.Current.Resources["Montserrat"];
            textBlockAudioOut.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_1.Children.Add(textBlockAudioOut);
            Grid.SetRow(textBlockAudioOut, 0);


            // The first list comes from Amsip, and Show later replaces it with the endpoint
            // friendly names. The selection handlers look the chosen name up both among the
            // endpoints and in the Amsip list, so both sources need to use the same names, or the
            // saved index becomes -1.
            comboBoxAudioOut.ItemsSource = Amsip.GetListSoundOut();
            comboBoxAudioOut.Text = Tools.Inst.GetStringDB(Tools.table.language, "title_select_output_device");
            comboBoxAudioOut.Margin = new System.Windows.Thickness(10, 5, 15, 5);
            grid_line_1.Children.Add(comboBoxAudioOut);
            Grid.SetRow(comboBoxAudioOut, 1);



            Grid.SetRow(grid_line_1, 0);

            grid_user_info.Children.Add(grid_line_1);



            grid_line_2.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_line_2.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            grid_line_2.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            grid_line_2.RowDefinitions.Last().Height = new System.Windows.GridLength(13, GridUnitType.Star);

            textBlockAudioIn.Text = Tools.Inst.GetStringDB(Tools.table.language, "input_device_choices");
            textBlockAudioIn.Margin = new System.Windows.Thickness(10, 10, 0, 0);
            textBlockAudioIn.FontFamily = (System.Windows.Media.FontFamily)System.Windows.Application.Current.Resources["Montserrat"];
            textBlockAudioIn.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size");
            grid_line_2.Children.Add(textBlockAudioIn);
            Grid.SetRow(textBlockAudioIn, 0);


            comboBoxAudioIn.ItemsSource = Amsip.GetListSoundIn();
            comboBoxAudioIn.Margin = new System.Windows.Thickness(10, 5, 15, 5);
            comboBoxAudioIn.Text = Tools.Inst.GetStringDB(Tools.table.language, "title_select_input_device");
            grid_line_2.Children.Add(comboBoxAudioIn);
            Grid.SetRow(comboBoxAudioIn, 1);


            Grid.SetRow(grid_line_2, 1);

            grid_user_info.Children.Add(grid_line_2);


            // Starts hidden, and SetErrorMessage shows it with a message. Resize, called at the
            // end of SetControls, sets it Visible again, which shows nothing while the text is
            // empty.
            textBlockError.Foreground = ColorEdit.Red;
            // Resize later replaces this size with the zoomed value.
            textBlockError.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, "add_contact_popup_textbox_font_size");
            textBlockError.Margin = new System.Windows.Thickness(10, 5, 10, 10);
            textBlockError.HorizontalAlignment = HorizontalAlignment.Center;
            textBlockError.Visibility = Visibility.Hidden;
            textBlockError.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(textBlockError, 3);
            grid_user_info.Children.Add(textBlockError);


            stackPanelButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            stackPanelButton.Orientation = System.Windows.Controls.Orientation.Horizontal;
            stackPanelButton.Background = ColorEdit.Anthracite;
            stackPanelButton.Margin = new System.Windows.Thickness(10, 30, 10, 10);
            stackPanelButton.Background = ColorEdit.Beige;

            buttonCancel.Content = "Fermer";
            buttonCancel.Width = 103;
            buttonCancel.Click += new System.Windows.RoutedEventHandler(this.ButtonCancel_Click);
            buttonCancel.Cursor = System.Windows.Input.Cursors.Hand;
            buttonCancel.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            // The configured width replaces the 103 set a few lines above.
            buttonCancel.Width = Tools.Inst.GetDoubleDB("add_contact_popup_button_width");
            buttonCancel.Foreground = System.Windows.Media.Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonCancel.Background = ColorEdit.Red;
            buttonCancel.FontWeight = System.Windows.FontWeights.Medium;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            // Hovering swaps the background to its transparent variant, and leaving restores the
            // solid red.
            buttonCancel.MouseEnter += new MouseEventHandler(ButtonCancel_MouseEnter);
            buttonCancel.MouseLeave += new MouseEventHandler(ButtonCancel_MouseLeave);
            stackPanelButton.Children.Add(buttonCancel);

            buttonOK.Content = Tools.Inst.GetStringDB(Tools.table.language, "title_save");
            buttonOK.Width = 120;
            buttonOK.Foreground = System.Windows.Media.Brushes.White;
            buttonOK.FontWeight = System.Windows.FontWeights.Medium;
            buttonOK.Background = ColorEdit.Primary;
            buttonOK.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height");
            buttonOK.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["RoundedButton"];
            buttonOK.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size");
            buttonOK.Click += new System.Windows.RoutedEventHandler(this.ButtonOK_Click);
            buttonOK.Cursor = System.Windows.Input.Cursors.Hand;
            // Collapsed takes no layout space, so the bar shows only the close button until
            // something makes this one visible.
            buttonOK.Visibility = Visibility.Collapsed;
            buttonOK.MouseEnter += new MouseEventHandler(ButtonOK_MouseEnter);
            buttonOK.MouseLeave += new MouseEventHandler(ButtonOK_MouseLeave);
            stackPanelButton.Children.Add(buttonOK);
            grid_user_info.Children.Add(stackPanelButton);
            Grid.SetRow(stackPanelButton, 4);

            // GridData, GridContent and GridBackground come from PopUpGeneric. The form goes into
            // GridData, and the background is stretched over four columns and three rows of its
            // parent grid.
            GridData.Children.Add(grid_form);
            GridContent.Background = System.Windows.Media.Brushes.Transparent;
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);

            Resize();
        }

        /// <summary>
        /// Finds the active capture endpoint whose friendly name equals the selected text, makes it
        /// the default, then saves the matching Amsip index off the UI thread. A placeholder entry
        /// such as the "no device found" text matches no endpoint, so nothing is changed or saved.
        /// </summary>
        private void ComboBoxAudioIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MMDeviceCollection devicesIn = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

            if (devicesIn != null && comboBoxAudioIn != null && comboBoxAudioIn.SelectedItem != null)
            {
                // Matching is by exact, case-sensitive string equality. If two endpoints share a
                // name, the first one enumerated is used.
                MMDevice selectedDevice = devicesIn.FirstOrDefault(device => device.DeviceFriendlyName == comboBoxAudioIn.SelectedItem.ToString());
                if (selectedDevice != null)
                {
                    Message.Debug("(AudioPopup::ComboBoxChanged) Save Audio In : " + selectedDevice.DeviceFriendlyName);
                    Tools.Inst.DeviceEnumerator.SetDefaultAudioEndpoint(selectedDevice);
                    // The save runs on a new background thread, so it does not block the UI and
                    // does not keep the process alive at exit. selectedDevice is captured by the
                    // closure.
                    new Thread(delegate ()
                    {
                        Thread.CurrentThread.IsBackground = true;
                        // FindIndex returns -1 when the name is not in the Amsip list, and that -1
                        // is passed on as it is.
                        Amsip.SaveAudioIn(Amsip.GetListSoundIn().FindIndex(p => p == selectedDevice.DeviceFriendlyName));
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Mirrors the input handler, using render endpoints and the Amsip output list.
        /// </summary>
        private void ComboBoxAudioOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MMDeviceCollection devicesOut = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
            if (devicesOut != null && comboBoxAudioOut != null && comboBoxAudioOut.SelectedItem != null)
            {
                MMDevice selectedDevice = devicesOut.FirstOrDefault(device => device.DeviceFriendlyName == comboBoxAudioOut.SelectedItem.ToString());
                if (selectedDevice != null)
                {
                    Message.Debug("(AudioPopup::ComboBoxChanged) Save Audio Out : " + selectedDevice.DeviceFriendlyName);
                    Tools.Inst.DeviceEnumerator.SetDefaultAudioEndpoint(selectedDevice);
                    new Thread(delegate ()
                    {
                        Thread.CurrentThread.IsBackground = true;
                        // Example: if the Amsip output list is ["Speakers", "Headset"] and
                        // "Headset" is chosen, id is 1. A name missing from the list gives -1.
                        int id = Amsip.GetListSoundOut().FindIndex(p => p == selectedDevice.DeviceFriendlyName);
                        Amsip.SaveAudioOut(id);
                    }).Start();
                }
            }

        }
        private void ButtonCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            buttonCancel.Background = ColorEdit.Red;
        }

        private void ButtonCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            buttonCancel.Background = ColorEdit.RedTransparent;
        }

        private void ButtonOK_MouseLeave(object sender, MouseEventArgs e)
        {
            buttonOK.Background = ColorEdit.Primary;
        }
        
        private void ButtonOK_MouseEnter(object sender, MouseEventArgs e)
        {
            buttonOK.Background = ColorEdit.PrimaryTransparent;
        }

        /// <summary>
        /// Runs in this order: fields created, then laid out, then the defaults preselected. No
        /// selection handler is attached yet, so this preselection saves nothing.
        /// </summary>
        public AudioPopUp()
        {
            InitializeControls();
            SetControls();
            UpdateSelectedComboboxs();
        }


        /// <summary>
        /// Scales the popup by the zoom factor. Example: a zoom of 1.5 gives a content height of
        /// 400 × 1.5 = 600, and the width and both font sizes are scaled from their style values by
        /// the same factor.
        /// </summary>
        public void Resize()
        {
            GridContent.Height = 400 * Tools.Inst.GetZoom();
            GridContent.Width = Tools.Inst.GetDoubleDB("popup_generic_grid_content_width") * Tools.Inst.GetZoom(); 
            // Makes the error line visible even when it holds no text. SetErrorMessage with false
            // hides it again.
            textBlockError.Visibility = Visibility.Visible;
            textBlockError.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();
            textBlockAudioSetting.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom();
        }

        /// <summary>
        /// Close only hides the popup. The combo boxes and their handlers remain, so the next Show
        /// reuses them.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Passing an empty text with false is how Show and ButtonOK_Click reset the error line.
        /// Hidden, unlike Collapsed, keeps the row's height in the layout.
        /// </summary>
        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            textBlockError.Text = p_msg;
            textBlockError.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Clears the error and hides the popup. The device choices were already applied when the
        /// selection changed, so nothing is saved here. An exception from Hide is logged and its
        /// message shown in the red error line.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs obj)
        {
            try
            {
                SetErrorMessage("", false);
                Hide();
            }
            catch (WindowMessage ae)
            {
                Message.Error("(AddContactPopup::buttonOK_Click) JMCMS exception occurend when adding contact : ", ae);
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + ae.Message, true);
            }
            catch (Exception e)
            {
                SetErrorMessage("Echec lors de l'ajout du contact : " + e.Message, true);
                Message.Error("(AddContactPopup::buttonOK_Click) failed to add contact : ", e);
            }
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Rebuilds both lists from the active endpoints of each direction. ItemsSource is first
        /// reset to an empty list, then set to the friendly names. With no endpoints, a single
        /// placeholder entry is shown and selected so the box is not blank. Exceptions are not
        /// caught here; Show and the device-state handler catch and log them.
        /// </summary>
        public void UpdateComboboxs()
        {
            MMDeviceCollection devicesOut = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
            comboBoxAudioOut.ItemsSource = new ArrayList();
            if (devicesOut.Count > 0)
            {
                comboBoxAudioOut.ItemsSource = devicesOut.Select(x => x.DeviceFriendlyName).ToList();
            }
            else
            {
                comboBoxAudioOut.ItemsSource = new ArrayList { "Aucun périphérique de sortie n'a été trouvé" };
                // Selecting the placeholder fires SelectionChanged if a handler is attached. The
                // handler finds no endpoint with that text and does nothing.
                comboBoxAudioOut.SelectedIndex = 0;
            }

            MMDeviceCollection devicesIn = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
            comboBoxAudioIn.ItemsSource = new ArrayList();
            if (devicesIn.Count > 0)
            {
                comboBoxAudioIn.ItemsSource = devicesIn.Select(x => x.DeviceFriendlyName).ToList();
            }
            else
            {
                comboBoxAudioIn.ItemsSource = new ArrayList { "Aucun périphérique d'entrée n'a été trouvé" };
                comboBoxAudioIn.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Refreshes both lists and their selection when an endpoint's state changes.
        /// Dispatcher.Invoke runs the work on the UI thread that owns the combo boxes and waits for
        /// it. An exception raised inside is rethrown here and logged.
        /// </summary>
        private void NotificationClient_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            try
            {
                if (e.DeviceId != null)
                {
                    // The device is fetched only to log its name. If the lookup fails, the catch
                    // logs it and the lists are not refreshed.
                    MMDevice device = Tools.Inst.DeviceEnumerator.GetDevice(e.DeviceId);
                    
                    Message.Debug("(AudioPopup::DeviceStateChanged) OnDeviceStateChanged " + device.DeviceFriendlyName + " (" + e.DeviceState.ToString() + ")" );
                    Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                       UpdateComboboxs();
                       UpdateSelectedComboboxs();
                    }));
                    
                }
            }
            catch (Exception ex)
            {
                Message.Error("(AudioPopup::NotificationClient_DeviceStateChanged)", ex);
            }
        }
        
        /// <summary>
        /// On a change of default device, only the selection is refreshed, on the UI thread; the
        /// lists themselves are left as they are.
        /// </summary>
        private void NotificationClient_DefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
        {
            try
            {
                if (e.DeviceId != null)
                {
                    Tools.Inst.DeviceEnumerator.GetDevice(e.DeviceId);
                    Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            UpdateSelectedComboboxs();
                        }));
                    }
            }
            catch (Exception ex)
            {
                Message.Error("(AudioPopup::NotificationClient_DefaultDeviceChanged)", ex);
            }
        }

        /// <summary>
        /// Selects, in each box, the friendly name of the current default endpoint for the Console
        /// role. Selection is by string, so it matches only when the list holds that same friendly
        /// name. Each direction has its own try block, so a failure for output still lets the input
        /// selection run.
        /// </summary>
        public void UpdateSelectedComboboxs()
        {
            // Sélectionne le device de sortie par défaut
            try
            {
                MMDeviceCollection devicesOut = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                // With no active endpoints the default lookup is skipped, which leaves the
                // placeholder selected.
                if (devicesOut.Count > 0)
                {
                    MMDevice defaultHaut = Tools.Inst.DeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                    if (defaultHaut != null)
                    {
                        Message.Debug("(AudioPopup::UpdateSelected) Update Audio Out : " + defaultHaut.DeviceFriendlyName);
                        // If this changes the selection while the handlers are attached,
                        // SelectionChanged fires, sets the same endpoint as default again and
                        // saves its index.
                        comboBoxAudioOut.SelectedItem = defaultHaut.DeviceFriendlyName;
                    }
                }
            }
            catch (Exception ex) 
            {
                Message.Error("(AudioPopUp::UpdateSelectedComboboxs)", ex); 
            }

            // Sélectionne le device d'entrée par défaut
            try
            {
                MMDeviceCollection devicesIn = Tools.Inst.DeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                if (devicesIn.Count > 0)
                {
                    MMDevice defaultDefault = Tools.Inst.DeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);

                    if (defaultDefault != null)
                    {
                        Message.Info("(AudioPopup::UpdateSelected) Update Audio Int : " + defaultDefault.DeviceFriendlyName);
                        comboBoxAudioIn.SelectedItem = defaultDefault.DeviceFriendlyName;
                    }
                }
            }
            catch (Exception ex) { Message.Error("(AudioPopUp::UpdateSelectedComboboxs)", ex); }

        }

        /// <summary>
        /// Runs in this order: error cleared, lists rebuilt, defaults selected, and only then are
        /// the handlers attached, so the first Show saves nothing. Removing each handler before
        /// adding it keeps exactly one subscription however often Show runs, because a new delegate
        /// to the same method and target compares equal. On later calls the handlers stay attached
        /// while the lists are rebuilt.
        /// </summary>
        public void Show()
        {
            try
            {
                SetErrorMessage("", false);
                UpdateComboboxs();
                UpdateSelectedComboboxs();

                comboBoxAudioOut.SelectionChanged -= new SelectionChangedEventHandler(ComboBoxAudioOut_SelectionChanged);
                comboBoxAudioOut.SelectionChanged += new SelectionChangedEventHandler(ComboBoxAudioOut_SelectionChanged);

                comboBoxAudioIn.SelectionChanged -= new SelectionChangedEventHandler(ComboBoxAudioIn_SelectionChanged);
                comboBoxAudioIn.SelectionChanged += new SelectionChangedEventHandler(ComboBoxAudioIn_SelectionChanged);
                
                // The background is made visible only on the change from not shown to shown.
                if (!IsShow)
                {
                    GridBackground.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                Message.Error("(AudioPopUp::Show)", ex);
            }
            // Set even when the block above failed, so a failed Show still counts as shown. The
            // next call then skips the background step unless IsShow has been reset.
            IsShow = true;
        }
    }
}
