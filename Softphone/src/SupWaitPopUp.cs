/*
 * Shows a popup listing the calls waiting on one supervised line, either as ringing entries or as
 * parked entries, and can transfer the current SIP call to that line. Show records the line, puts
 * up a loading state and asks for that line's call info on a background thread. The returned calls
 * come back through Update, which passes them to Initialize when the line and supervision function
 * match. Initialize swaps in the new data and starts a BackgroundWorker: its DoWork adds a name to
 * the title, and its completion handler fills the virtual list on the UI thread. The title text,
 * mode string and entry lists are fields shared by these steps.
 */
using log4net;
using static jalnorel.WindowsApi;
using jalnorel.WebServices;
using jalnorel;
using Softphone.Sources.UI.Elements;
using softphone.Sources.Supervision;
using static Softphone.Sources.Calls.ManagePanel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.ComponentModel;
using Softphone.Sources.PopUp;

namespace softphone
{
    /// <summary>
    /// Modal-style popup built in code on the PopUpGeneric base: the title bar sits above a beige
    /// body holding the sort header, the call list, an error line and the Cancel/Transfer buttons.
    /// </summary>
    public class SupWaitPopUp : PopUpGeneric
    {
        private Grid _gridForm;
        private Grid _gridUserInfo;
        private Grid grid_line_0;
        private Grid grid_line_1;
        private Grid grid_line_2;
        private Grid grid_line_3;
        private System.Windows.Controls.Border rectangleTitle;
        private System.Windows.Controls.TextBlock title;
        private System.Windows.Controls.TextBlock emptyMessage;
        private System.Windows.Controls.TextBlock loadingTextBlock;
        private System.Windows.Controls.TextBlock errorMessage;
        private System.Windows.Controls.StackPanel stackpanelButtons;
        private System.Windows.Controls.Button buttonTransfert;
        private System.Windows.Controls.Button buttonCancel;
        /// <summary>
        /// Supervision button the popup was last opened or refreshed for; Update compares its
        /// function against it, and DoWork and the completion handler read its parameters.
        /// </summary>
        private SupervisionData _supervisionData;
        private System.Collections.Generic.List<SortCol> _listSortCol;
        private SortBar _sortBar;
        /// <summary>
        /// Latest call array handed to Initialize; the completion handler turns it into list rows,
        /// and a null value leaves the list as it was.
        /// </summary>
        private CallInfo[] _wait;
        private Bookmark _bookmark;
        public Bookmark Bookmark { get { return _bookmark; } set { this._bookmark = value; } }
        /// <summary>
        /// External line id of the supervised line, taken from the button in Show; Update ignores
        /// results for any other line, and transfers are sent to it.
        /// </summary>
        private string _lineId;
        /// <summary>
        /// _lastLineId and _lastTitle remember the last line shown and its finished title, so
        /// reopening the same line shows the old title instead of the refresh placeholder.
        /// </summary>
        private string _lastLineId;
        private string _lastTitle;
        /// <summary>
        /// Mode string from Initialize: "1;0;0;" selects the ringing-queue view and any other value
        /// selects the parked view.
        /// </summary>
        private string _param;
        /// <summary>
        /// Title being built: set in Show or Initialize, extended with a name by DoWork, then
        /// written to the title block when the worker completes.
        /// </summary>
        private string _superv;
        /// <summary>
        /// Creates the layout containers and buttons and wires the worker's handlers; it must run
        /// before SetControls, which only configures and places these objects.
        /// </summary>
        public void InitializeControls()
        {
            _gridForm = new Grid();
            _gridUserInfo = new Grid();
            grid_line_0 = new Grid();
            grid_line_1 = new Grid();
            grid_line_2 = new Grid();
            grid_line_3 = new Grid();
            rectangleTitle = new BorderRadius().GetCustomBorder(Brushes.White, Brushes.White, new CornerRadius(10, 10, 0, 0), 1);
            title = new TextBlock();
            errorMessage = new TextBlock();
            stackpanelButtons = new StackPanel();
            buttonTransfert = new Button();
            buttonCancel = new Button();
            // One worker is reused for every refresh, so Initialize starts it only when it is not
            // already running.
            _selectItemBW = new BackgroundWorker();
            _selectItemBW.DoWork += new DoWorkEventHandler(SelectItem_DoWork);
            _selectItemBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SelectItem_RunWorkerCompleted);
        }

        /// <summary>
        /// Arranges every control into the nested grids and ends with Resize so the sizes match the
        /// current zoom.
        /// </summary>
        public void SetControls()
        {
            // Two rows: a fixed 50-pixel title band and a star row that takes the rest of the
            // height for the body.
            _gridForm.RowDefinitions.Add(new RowDefinition());
            _gridForm.RowDefinitions.Last().Height = new System.Windows.GridLength(50, GridUnitType.Pixel);
            _gridForm.RowDefinitions.Add(new RowDefinition());
            _gridForm.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Star);

            Grid.SetRow(rectangleTitle, 0);
            _gridForm.Children.Add(rectangleTitle);


            title.Foreground = UIElementEdit.ColorEdit.Primary;
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Margin = new Thickness(30, 0, 0, 0);
            Grid.SetRow(title, 0);
            _gridForm.Children.Add(title);

            _gridUserInfo.ShowGridLines = Tools.Inst.showGridLines;
            // Five auto-sized rows: header line, sort bar, a spare row, the list with its
            // overlays, and the buttons in row 4; with Auto sizing the numeric values do not set
            // the height.
            _gridUserInfo.RowDefinitions.Add(new RowDefinition());
            _gridUserInfo.RowDefinitions.Last().Height = new System.Windows.GridLength(0.5, GridUnitType.Auto);
            _gridUserInfo.RowDefinitions.Add(new RowDefinition());
            _gridUserInfo.RowDefinitions.Last().Height = new System.Windows.GridLength(0.7, GridUnitType.Auto);
            _gridUserInfo.RowDefinitions.Add(new RowDefinition());
            _gridUserInfo.RowDefinitions.Last().Height = new System.Windows.GridLength(0.5, GridUnitType.Auto);
            _gridUserInfo.RowDefinitions.Add(new RowDefinition());
            _gridUserInfo.RowDefinitions.Last().Height = new System.Windows.GridLength(0.7, GridUnitType.Auto);
            _gridUserInfo.RowDefinitions.Add(new RowDefinition());
            _gridUserInfo.RowDefinitions.Last().Height = new System.Windows.GridLength(1, GridUnitType.Auto);
            _gridUserInfo.Background = UIElementEdit.ColorEdit.Beige;
            _gridUserInfo.Margin = new Thickness(20, 0, 10, 0);
            Grid.SetRow(_gridUserInfo, 1);
            _gridForm.Children.Add(_gridUserInfo);

            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Auto);
            grid_line_0.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_0.ColumnDefinitions.Last().Width = new GridLength(13, GridUnitType.Star);
            Grid.SetRow(grid_line_0, 0);
            _gridUserInfo.Children.Add(grid_line_0);
            grid_line_1.VerticalAlignment = VerticalAlignment.Center;

            // Column headers for waiting time, caller, number and actions; the star widths
            // 0.25/0.75/1/0.25 split the bar in the ratio 1:3:4:1.
            _listSortCol = new List<SortCol>() {
                    new SortCol("Attente",new GridLength(0.25,GridUnitType.Star) , null),
                    new SortCol("Appelant", new GridLength(0.75, GridUnitType.Star), null),
                    new SortCol("Numéro", new GridLength(1, GridUnitType.Star), null),
                    new SortCol("Actions", new GridLength(0.25, GridUnitType.Star), null)
           };

            _sortBar = new SortBar(_listSortCol);

            _sortBar.GridContent.ShowGridLines = Tools.Inst.showGridLines;
            Grid.SetColumn(_sortBar.GridContent, 0);
            grid_line_1.Children.Add(_sortBar.GridContent);
            Grid.SetRow(grid_line_1, 1);
            _gridUserInfo.Children.Add(grid_line_1);

            grid_line_2.ColumnDefinitions.Add(new ColumnDefinition());
            grid_line_2.Background = UIElementEdit.ColorEdit.Red;
            grid_line_2.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);



             // Scrollable list that receives the entry grids; its scroll area is fixed at 100
             // units high.
             _listVirtual = new ListVirtual();
             _listVirtual.Scroll.Height = 100;
              Grid.SetColumn(_listVirtual.GridContent, 0);
              grid_line_3.Children.Add(_listVirtual.GridContent);

             // The loading indicator and the empty-list message share grid_line_3 with the list,
             // and they start collapsed; Show and the completion handler switch them.
             loadingTextBlock = new System.Windows.Controls.TextBlock() { Text = "...", TextAlignment = TextAlignment.Center, FontSize = 50, FontWeight = FontWeights.Medium, Foreground = Brushes.DimGray, Margin = new Thickness(0, 10, 0, 0),Visibility = Visibility.Collapsed };
            grid_line_3.Children.Add(loadingTextBlock);

            emptyMessage = new System.Windows.Controls.TextBlock() { Text = "Vous n'avez pas d'appel en attente", FontSize = 15, FontWeight = FontWeights.Medium, Foreground = Brushes.DimGray, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 10, 0, 0), Visibility = Visibility.Collapsed };
            grid_line_3.Children.Add(emptyMessage);


            Grid.SetRow(grid_line_3, 3);
            _gridUserInfo.Children.Add(grid_line_3);


            errorMessage.Foreground = UIElementEdit.ColorEdit.Red;
            errorMessage.FontSize = Tools.Inst.GetDoubleDB(Tools.table.style, Tools.style.add_contact_popup_textbox_font_size.ToString());
            errorMessage.Margin = new Thickness(10, 5, 10, 10);
            errorMessage.HorizontalAlignment = HorizontalAlignment.Center;
            errorMessage.Visibility = Visibility.Hidden;
            errorMessage.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(errorMessage, 3);
            _gridUserInfo.Children.Add(errorMessage);

            stackpanelButtons.HorizontalAlignment = HorizontalAlignment.Right;
            stackpanelButtons.Orientation = Orientation.Horizontal;
            stackpanelButtons.Background = UIElementEdit.ColorEdit.Anthracite;
            stackpanelButtons.Margin = new Thickness(10, 20, 10, 0);
            stackpanelButtons.Background = UIElementEdit.ColorEdit.Beige;
            stackpanelButtons.HorizontalAlignment = HorizontalAlignment.Center;

            // Cancel's width is set twice, and the later value read from the style table is the
            // one that holds.
            buttonCancel.Content = Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.cancel.ToString());
            buttonCancel.Width = 103;
            buttonCancel.Click += new System.Windows.RoutedEventHandler(this.ButtonCancel_Click);
            buttonCancel.Style = (Style)App.Current.Resources["RoundedButton"];
            buttonCancel.Height = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_button_height.ToString());
            buttonCancel.Width = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_button_width.ToString());
            buttonCancel.Foreground = Brushes.White;
            buttonCancel.FontSize = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_button_font_size.ToString());
            buttonCancel.Background = UIElementEdit.ColorEdit.Red;
            buttonCancel.Cursor = Cursors.Hand;
            buttonCancel.Margin = new Thickness(0, 0, 10, 0);
            buttonCancel.MouseEnter += ButtonCancel_MouseEnter;
            buttonCancel.MouseLeave += ButtonCancel_MouseLeave;
            _ = stackpanelButtons.Children.Add(buttonCancel);

            // Transfer starts collapsed; Show, Initialize and the completion handler reveal it
            // only when a SIP call exists and the button's params are not "1;1;0;".
            buttonTransfert.Content = Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.text_add_call.ToString());
            buttonTransfert.Visibility = Visibility.Collapsed;
            buttonTransfert.Cursor = Cursors.Hand;
            buttonTransfert.Foreground = Brushes.White;
            buttonTransfert.Background = UIElementEdit.ColorEdit.Primary;
            buttonTransfert.Height = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_button_height.ToString());
            buttonTransfert.Style = (Style)App.Current.Resources["RoundedButton"];
            buttonTransfert.FontSize = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_button_font_size.ToString());
            buttonTransfert.Click += new System.Windows.RoutedEventHandler(this.ButtonTransfert_Click);
            buttonTransfert.Width = 200;
            buttonTransfert.Margin = new Thickness(10, 0, 10, 0);
            buttonTransfert.Padding = new Thickness(10, 0, 10, 0);
            buttonTransfert.MouseEnter += ButtonOK_MouseEnter;
            buttonTransfert.MouseLeave += ButtonOK_MouseLeave;
            _ = stackpanelButtons.Children.Add(buttonTransfert);

            _ = _gridUserInfo.Children.Add(stackpanelButtons);
            Grid.SetRow(stackpanelButtons, 4);

            // Places the finished form in the base class content grid and stretches the background
            // overlay over 4 columns and 3 rows.
            _ = GridData.Children.Add(_gridForm);
            GridData.Background = Brushes.Transparent;
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);
            Resize();
        }
        /// <summary>
        /// Hover handlers swap each button between its solid colour and its transparent variant.
        /// </summary>
        private void ButtonCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonCancel.Background = UIElementEdit.ColorEdit.Red;
        }
        private void ButtonCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            this.buttonCancel.Background = UIElementEdit.ColorEdit.RedTransparent;
        }
        private void ButtonOK_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonTransfert.Background = UIElementEdit.ColorEdit.Primary;
        }
        private void ButtonOK_MouseEnter(object sender, MouseEventArgs e)
        {
            this.buttonTransfert.Background = UIElementEdit.ColorEdit.PrimaryTransparent;
        }
        /// <summary>
        /// Placeholder behaviour: on focus, text equal to the localized placeholder is cleared and
        /// turned black; on losing focus, a blank or whitespace box gets the placeholder back in
        /// grey.
        /// </summary>
        private void Text_box_firstname_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.edit_buttons_name.ToString()))
            {
                ((TextBox)sender).Foreground = UIElementEdit.ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_firstname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.edit_buttons_name.ToString());
                ((TextBox)sender).Foreground = UIElementEdit.ColorEdit.Anthracite;
            }
        }
        private void Text_box_lastname_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Text == Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.edit_buttons_number.ToString()))
            {
                ((TextBox)sender).Foreground = UIElementEdit.ColorEdit.Black;
                ((TextBox)sender).Text = "";
            }
        }
        private void Text_box_lastname_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(((TextBox)sender).Text))
            {
                ((TextBox)sender).Text = Tools.Inst.GetStringDB(Tools.table.language, Tools.languageCode.edit_buttons_number.ToString());
                ((TextBox)sender).Foreground = UIElementEdit.ColorEdit.Anthracite;
            }
        }



        /// <summary>
        /// Logger wrapper that records every caught exception in this class.
        /// </summary>
        private readonly WindowMessage Message = new WindowMessage(LogManager.GetLogger(typeof(SupWaitPopUp)));
        /// <summary>
        /// Row objects currently displayed; Initialize disposes and clears them before each refill,
        /// so rows from the previous refresh do not pile up.
        /// </summary>
        private List<ParkEntry> _listParkEntry = new List<ParkEntry>();
        private List<RingEntry> _listRingPopUp = new List<RingEntry>();

        /// <summary>
        /// Controls must be built before they are laid out, so InitializeControls runs before
        /// SetControls.
        /// </summary>
        public SupWaitPopUp()
        {
            InitializeControls();
            SetControls();
        }

        /// <summary>
        /// Scales the base 600 x 365 size and the font sizes by the zoom factor; for example, a
        /// zoom of 1.5 gives 900 x 547.5.
        /// </summary>
        public void Resize()
        {
            GridContent.Height = 365 * Tools.Inst.GetZoom();
            GridContent.Width = 600 * Tools.Inst.GetZoom();
            errorMessage.Visibility = Visibility.Visible;
            errorMessage.FontSize = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_textbox_font_size.ToString()) * Tools.Inst.GetZoom();
            title.FontSize = Tools.Inst.GetDoubleDB(Tools.style.add_contact_popup_font_size.ToString()) * Tools.Inst.GetZoom();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void SetErrorMessage(string p_msg, bool p_visible)
        {
            errorMessage.Text = p_msg;
            errorMessage.Visibility = p_visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Transfers the current SIP call to the supervised line on a thread-pool task, then
        /// refreshes the bookmark and closes the popup; a failure shows its message in the error
        /// line and leaves the popup open.
        /// </summary>
        private async void ButtonTransfert_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetErrorMessage("", false);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // The call is read inside the task, and its number is used to drop the
                    // matching entries from the main window's active call list after the transfer
                    // request.
                    var call = Amsip.CurrentSipCall;
                    Tools.Inst.WindowsApi.RcSSTransfer(Tools.Inst.WindowsApi.Mqtt.LineId, call.CallId, _lineId);
                    MainWindow.ActiveCallList.RemoveAll(item => item.otherInfoNumber == call.RemoteCallerNumber);
                });
                _bookmark.Refresh();
                // Once no SIP calls are left there is nothing to transfer, so the button is hidden
                // for the next opening.
                if (Amsip.SipCallCollection.Count == 0)
                {
                    buttonTransfert.Visibility = Visibility.Collapsed;
                }
                Hide();
            }
            catch (WindowMessage ex)
            {
                SetErrorMessage("Le serveur distant a renvoyée une erreur lors de l'ajout du contact : " + ex.Message, true);
                Message.Error("(EditButton::buttonOK_Click) JMCMS exception occurend when adding contact : ", ex);
            }
            catch (Exception ex)
            {
                SetErrorMessage("Echec lors de l'ajout du contact : " + ex.Message, true);
                Message.Error("(ParkEntry:Retrieve)", ex);
            }
        }

        /// <summary>
        /// Entry point for call info that arrives for a line: the data is used only when it is for
        /// the line this popup shows and the button's function is "SupWaitQ". The params-bis string
        /// becomes the mode for Initialize.
        /// </summary>
        public void Update(CallInfo[] calls, string line_id)
        {
            try
            {
                if (line_id == _lineId && this._supervisionData != null && (this._supervisionData.function.Equals("SupWaitQ")))
                {
                    Initialize(calls, _supervisionData.GetParamsBis(), line_id, _supervisionData);
                }
            }
            catch (Exception ex)
            {
                Message.Error("(ParkEntry:Retrieve)", ex);
            }
        }
        /// <summary>
        /// Opens the popup for a supervision button. It resets the title and list, starts the
        /// loading indicator and asks for the line's calls, which later come back through Update.
        /// </summary>
        public void Show(SupervisionData _button)
        {           
            SetErrorMessage("", false);
            _lineId = ButtonEntry.GetExternalLineId(_button);
            _supervisionData = _button;

            // A different line gets the refresh placeholder and clears the cached title; the same
            // line reuses the title that the last completed refresh produced.
            if (_lastLineId != _lineId)
            {
                _superv = "Rafraichissement ...";
                _lastTitle = "";
                _lastLineId = _lineId;
            }
            else
            {
                _superv = _lastTitle;
            }
            loadingTextBlock.Visibility = Visibility.Visible;
            emptyMessage.Visibility = Visibility.Collapsed;
            // The list is cleared on the UI thread before the request goes out, so rows from the
            // previous line are not shown while the new data loads.
            Application.Current.Dispatcher.Invoke(new System.Action(() => { _listVirtual.Clear(); }));
            // The call-info request runs on a background thread so opening the popup does not
            // block the UI; its result is not awaited here.
            Thread _thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Tools.Inst.WindowsApi.Mqtt.RcGetCallInfoAsync(_lineId);
            });
            _thread.Start();
            if (title != null)
            {
                title.Text = _superv;
            }

            buttonTransfert.Visibility = Visibility.Collapsed;
            // Params "1;1;0;" always hide Transfer; otherwise it is shown when at least one SIP
            // call exists, and with no call it stays hidden from the reset above.
            if (_button.GetParamsBis() == "1;1;0;")
            {
                buttonTransfert.Visibility = Visibility.Collapsed;
            }
            else if (Amsip.SipCallCollection.Count >= 1)
            {
                buttonTransfert.Visibility = Visibility.Visible;
            }

            // The background overlay is made visible only on the first opening; later calls while
            // already shown only refresh the content.
            if (!IsShow)
            {
                GridBackground.Visibility = Visibility.Visible;
            }

            IsShow = true;
        }

        BackgroundWorker _selectItemBW = null;
        /// <summary>
        /// Runs after DoWork and switches to the UI thread to hide the loader, store the finished
        /// title for Show to reuse, and build rows from _wait.
        /// </summary>
        private void SelectItem_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                loadingTextBlock.Visibility = Visibility.Collapsed;

                _lastTitle = _superv;
                title.Text = _superv;

                if (_wait != null)
                {
                    var _calls = _wait.ToList();

                    // Ring mode wraps each call in a RingEntry and always hides Transfer; park
                    // mode wraps calls in ParkEntry and shows Transfer under the same rules as
                    // Show.
                    if (_param == "1;0;0;")
                    {
                        // Rows are appended to lists that Initialize emptied, so each completion
                        // must follow an Initialize or its rows are added to the old ones.
                        _calls.ForEach(item => _listRingPopUp.Add(new RingEntry(item, _lineId, this)));
                        _listVirtual.Initialize(GenListGridRing(_listRingPopUp));

                        buttonTransfert.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _calls.ForEach(item => _listParkEntry.Add(new ParkEntry(item, _lineId, this)));
                        _listVirtual.Initialize(GenListGridPark(_listParkEntry));

                        if (Amsip.SipCallCollection.Count >= 1 && _supervisionData.GetParamsBis() != "1;1;0;")
                        {
                            buttonTransfert.Visibility = Visibility.Visible;
                        }
                    }

                    // An empty call array still reaches this point, which shows "no waiting calls"
                    // instead of an empty list.
                    if (_calls.Count > 0)
                    {
                        emptyMessage.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        emptyMessage.Visibility = Visibility.Visible;
                    }
                }
            }));
        }
        /// <summary>
        /// Runs off the UI thread and looks up the queue line matching the button, so the owner's
        /// name can be added to the title.
        /// </summary>
        private void SelectItem_DoWork(object sender, DoWorkEventArgs e)
        {
            // Both prefixes are 6 characters long, so the lookup matches line_id_select values
            // ending with whatever follows the first 6 characters of the params. For example,
            // params "1;1;0;205" match any park line whose line_id_select ends with "205".
            var _info = _param == "1;0;0;" ?
                            Tools.Inst.WindowsApi.GetQueueLinesRingInfo().Where(p => p.function == PhoneInfo.eFunction.Ring).ToList().FirstOrDefault(b => !string.IsNullOrWhiteSpace(b.line_id_select) && b.line_id_select.ToString().EndsWith(_supervisionData.GetParams().Substring("1;0;0;".Length))) :
                            Tools.Inst.WindowsApi.GetQueueLinesParkInfo().Where(p => p.function == PhoneInfo.eFunction.Park).ToList().FirstOrDefault(b => !string.IsNullOrWhiteSpace(b.line_id_select) && b.line_id_select.ToString().EndsWith(_supervisionData.GetParams().Substring("1;1;0;".Length)));

            // First and last names are joined with a space, so with both empty the result " " is
            // whitespace and the title is unchanged; with "Ana" and an empty last name the title
            // gets " Ana" added.
            if (_info != null && !string.IsNullOrWhiteSpace(_info.firstname + " " + _info.lastname))
            {
                _superv = _superv + " " + (_info.firstname + " " + _info.lastname).Trim();
            }
        }
        /// <summary>
        /// Replaces the displayed data. It clears and disposes the old rows, stores the calls,
        /// button and mode, resets the title to the button's title, sets Transfer visibility and
        /// starts the worker that fills the list.
        /// </summary>
        public void Initialize(CallInfo[] _wait, string _param, string line_id,SupervisionData _button)
        {
            try
            {
                // List changes are sent to the UI thread through the dispatcher, because Update
                // may call this method from another thread.
                Application.Current.Dispatcher.Invoke(new System.Action(() => { _listVirtual.Clear(); }));
                _listParkEntry.ForEach(entry => entry.Dispose());
                  _listParkEntry.Clear();
                _listRingPopUp.ForEach(entry => entry.Dispose());
                   _listRingPopUp.Clear();
                this._wait = _wait;
                this._supervisionData = _button;
                this._param = _param;
                _superv = _button.GetTitle();
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // Transfer is hidden when there is no SIP call; with a call it is shown unless
                    // the params are "1;1;0;". The completion handler may still hide it in ring
                    // mode.
                    if (Amsip.SipCallCollection.Count == 0)
                    {
                        buttonTransfert.Visibility = Visibility.Collapsed;
                    }
                    else if (_button.GetParamsBis() != "1;1;0;")
                    {
                        buttonTransfert.Visibility = Visibility.Visible;
                    }
                }));
                // If a refresh is already running, no second run starts; the running worker's
                // completion handler reads the fields stored above when it fires.
                if (!_selectItemBW.IsBusy)
                {
                    _selectItemBW.RunWorkerAsync();
                }
             }
            catch (Exception ex)
            {
                Message.Error("(ParkEntry:Retrieve)", ex);
            }
        }

        /// <summary>
        /// Collects each entry's grid, in list order, for the virtual list; if an exception occurs
        /// it is logged and the grids gathered so far are returned.
        /// </summary>
        private List<Grid> GenListGridPark(List<ParkEntry> lst)
        {
            List<Grid> lst_grid = new List<Grid>();
            try
            {
                lst.ForEach(item => lst_grid.Add(item.GridContent));
            }
            catch (Exception ex) { Message.Error("(ParkEntry:Retrieve)", ex); }

            return lst_grid;
        }
        /// <summary>
        /// Same as GenListGridPark, but for ringing entries.
        /// </summary>
        private List<Grid> GenListGridRing(List<RingEntry> lst)
        {
            List<Grid> lst_grid = new List<Grid>();
            try
            {
                lst.ForEach(item => lst_grid.Add(item.GridContent));
            }
            catch (Exception ex) { Message.Error("(ParkEntry:Retrieve)", ex); }

            return lst_grid;
        }
        private ListVirtual _listVirtual;
        public delegate void RefreshContact();
    }
}
