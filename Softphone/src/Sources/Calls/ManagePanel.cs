/*
 * Builds and runs the softphone's main window content. It creates each panel and popup, wraps most
 * panels in generic tab containers, adds their grids to the main grid and passes the tab list to a
 * left menu. It then follows the connection state: OnOnline fills the profile labels, builds the
 * icon viewboxes and starts the panels' background refreshes, and OnOffline clears the labels and
 * panels. A dispatcher timer calls RefreshMevoHistory, which runs a BackgroundWorker to fetch
 * incoming calls, outgoing calls and mevo, then hands the results to the history and mevo panels.
 * The call panel, menu, Amsip instance, audio popup and supWaitPopUp are static, so every
 * construction replaces the values that all other code sees.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using jalnorel;
using jalnorel.WebServices;
using static jalnorel.WindowsApi;
using Softphone.Sources.Panel.Settings;
using Softphone.Sources.UI;
using Softphone.Sources.UI.Panel;
using softphone;
using Action = System.Action;

namespace Softphone.Sources.Calls;

public class ManagePanel
{
    /// <summary>
    /// Logs under the ManagePanel logger; every catch block in the class reports through it.
    /// </summary>
    private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(ManagePanel)));

    private MainWindow main;
    private DirectoryPanel directoryPanel;
    private MevoPanel mevoPanel;
    private SupervisionPanel supervisionPanel;
    private DialPanel dialPanel;
    private CallHistoryPanel callHistoryPanel;
    private SettingPanel settingPanel;
    private FaxPanel faxPanel;

    private static CallPanel callPanel;
    private static MenuLeft menuLeft;
    
    /// <summary>
    /// Created once when the type initializes and shared by all instances; the MainWindow setter
    /// forwards its window to it, and Disconnect_MouseUp calls StopAmsip on it.
    /// </summary>
    private static Amsip amsip = new Amsip();
    
    private DivertPopUp divertPopUp;
    private DoublePanelGeneric fax_panel;
    private DoublePanelGeneric directory_panel;
    private DoublePanelGeneric callHistoryPanelGeneric;
    private SimplePanelGeneric mevo_panel;
    private SimplePanelGeneric supervision_panel;
    private SimplePanelGeneric dialPanelGeneric;
    private DoublePanelGeneric settingPanelGeneric;

    private Grid _gridMain;

    private ContactPopUp _addContactPopUp;
    private static AudioPopUp _audioPopUp;
    private ForwardPopUp _forwardPopUp;
    private InformationPopUp _infoPopUp;
    private LostConnectionPopUp _lostConnectionPopUp;

    /// <summary>
    /// The constructor adds the tabs in a fixed order and then hands this list to MenuLeft.
    /// UpdateSettingPanel swaps the setting entry in place, so that order is kept.
    /// </summary>
    private List<MenuLeft.Tab> list_tab = new List<MenuLeft.Tab>();

    private Label company, name, number;
    private Label acronym;
    private Ellipse ellipse_profil;
    private Grid grid_number, grid_disconnect;
    private StackPanel stackDisconnect;

    private EditButtonPopUp editButtonPopUp;
    
    public static SupWaitPopUp supWaitPopUp;
    private SupervisionPopUp supervisionPopUp;
    private TransfertSupervisionPopUp transfertPopUp;

    private BackgroundWorker refreshMevoHistory;

    /// <summary>
    /// The interval is read from user_param in the constructor. Each tick calls RefreshMevoHistory.
    /// </summary>
    private DispatcherTimer dispatcher_timer = new DispatcherTimer();

    /// <summary>
    /// Guards against repeats. OnOnline runs only while this is false and sets it at the end.
    /// OnOffline runs only while it is true and resets it. RefreshMevoHistory does nothing while it
    /// is false.
    /// </summary>
    private bool _isOnline;
    
    public static Amsip Amsip
    {
        get { return amsip; }
        set { amsip = value; }
    }

    public static AudioPopUp AudioPoUp
    {
        get { return _audioPopUp; }
        set { _audioPopUp = value; }
    }

    public MainWindow MainWindow
    {
        get { return main; }
        // Assigning the window here is what gives Amsip a window. The constructor passes the main
        // field before any window has been set.
        set { main = value; Amsip.MainWindow = value; }
    }

    public static CallPanel CallPanel
    {
        get { return callPanel; }
        set { callPanel = value; }
    }

    public DialPanel DialPanel
    {
        get { return dialPanel; }
        set { dialPanel = value; }
    }

    public static MenuLeft MenuLeft
    {
        get { return menuLeft; }
        set { menuLeft = value; }
    }

    public LostConnectionPopUp LostConnectionPopUp
    {
        get { return _lostConnectionPopUp; }
        set { _lostConnectionPopUp = value; }
    }

    public StackPanel StackDisconnect
    {
        get { return stackDisconnect; }
        set { stackDisconnect = value; }
    }

    public CallHistoryPanel CallHistoryPanel
    {
        get { return callHistoryPanel; }
        set { callHistoryPanel = value; }
    }

    public MevoPanel MevoPanel
    {
        get { return mevoPanel; }
        set { mevoPanel = value; }
    }

    public FaxPanel FaxPanel
    {
        get { return faxPanel; }
        set { faxPanel = value; }
    }

    public Ellipse EllipseProfile
    {
        get { return ellipse_profil; }
        set { ellipse_profil = value; }
    }

    public Grid GridDisconnect
    {
        get { return grid_disconnect; }
        set { grid_disconnect = value; }
    }

    public Grid GridNumber
    {
        get { return grid_number; }
        set { grid_number = value; }
    }

    public Label LabelProfil
    {
        get { return acronym; }
        set { acronym = value; }
    }

    /// <summary>
    /// Rebuilds the settings panel. It removes the old wrapper's grid, creates a new SettingPanel
    /// and wrapper, adds the new grid and swaps the menu tab. FindIndex returns -1 when no setting
    /// tab exists, and the list indexer then throws ArgumentOutOfRangeException.
    /// </summary>
    public void UpdateSettingPanel()
    {
        _gridMain.Children.Remove(settingPanelGeneric.GridContent);
        settingPanel = new SettingPanel(Resize, _infoPopUp) { Manage = this };
        settingPanelGeneric = new DoublePanelGeneric("tab_setting", false, MenuLeft.NameElement.setting, settingPanel);
        _gridMain.Children.Add(settingPanelGeneric.GridContent);
        list_tab[list_tab.FindIndex(tab => tab.Name == MenuLeft.NameElement.setting)] = settingPanelGeneric.MenuLeftTab;
        // Runs last so the comboboxes are filled in the panel that is now shown.
        settingPanel.SetComboBoxValue();
    }


    /// <summary>
    ///     ManagePanel
    /// </summary>
    public ManagePanel(Grid grid_main_window, Label _company, Label _name, Label _number, Label _acronym)
    {
        // Any exception during construction is logged and swallowed. Every field assigned after
        // the failing step then keeps its default.
        try
        {
            company = _company;
            name = _name;
            number = _number;
            acronym = _acronym;
            _isOnline = false;

            _gridMain = grid_main_window;

            // main has not been assigned yet at this point. A window reaches Amsip only through
            // the MainWindow setter.
            Amsip.MainWindow = main;

            /// Create popup
            _addContactPopUp = new ContactPopUp();
            // One ContactPopUp instance is shared by the divert popup and the mevo, call history
            // and directory panels.
            divertPopUp = new DivertPopUp(_addContactPopUp);

            supWaitPopUp = new SupWaitPopUp();
            supervisionPopUp = new SupervisionPopUp();
            transfertPopUp = new TransfertSupervisionPopUp();
            editButtonPopUp = new EditButtonPopUp();

            /// Create dial panel, editbutton popup
            dialPanel = new DialPanel(supWaitPopUp, supervisionPopUp, transfertPopUp);
            dialPanelGeneric = new SimplePanelGeneric("tab_dial", false, MenuLeft.NameElement.dial, dialPanel);
            dialPanel.Manage = this;
            _gridMain.Children.Add(dialPanelGeneric.GridContent);

            /// Create background refresh for call history and mevo
            refreshMevoHistory = new BackgroundWorker();
            // DoWork runs on a worker thread and only fetches data. RunWorkerCompleted runs back
            // on the UI thread and updates the panels.
            refreshMevoHistory.DoWork += RefreshMevoHistory_DoWork;
            refreshMevoHistory.RunWorkerCompleted += RefreshMevoHistory_RunWorkerCompleted;

            /// Create call panel
            callPanel = new CallPanel(_gridMain, divertPopUp)
            {
                Manage = this,
                Bookmark = dialPanel.Bookmark
            };
            // The call panel reuses the dial panel's Bookmark, so the dial panel must be built
            // before it.
            _gridMain.Children.Add(callPanel.GridContent);

            /// Create settings panel
            _infoPopUp = new InformationPopUp();
            settingPanel = new SettingPanel(Resize, _infoPopUp)
            {
                Manage = this
            };
            settingPanelGeneric = new DoublePanelGeneric("tab_setting", false, MenuLeft.NameElement.setting, settingPanel);
            _gridMain.Children.Add(settingPanelGeneric.GridContent);

            /// Create popups
            _audioPopUp = new AudioPopUp();
            _forwardPopUp = new ForwardPopUp();

            /// Create mevo panel, forward information panel, lost connection panel
            mevoPanel = new MevoPanel(_addContactPopUp)
            {
                Manage = this
            };
            mevo_panel = new SimplePanelGeneric("tab_mevo", false, MenuLeft.NameElement.mevo, mevoPanel);
            // Gives the panel its own menu tab so it can change it later.
            mevoPanel.MenuLeftTab = mevo_panel.MenuLeftTab;
            _gridMain.Children.Add(mevo_panel.GridContent);

            _lostConnectionPopUp = new LostConnectionPopUp();

            /// Create call history panel
            callHistoryPanel = new CallHistoryPanel(_addContactPopUp);
            callHistoryPanelGeneric = new DoublePanelGeneric("tab_call_history", false, MenuLeft.NameElement.call_history,
                callHistoryPanel);
            callHistoryPanel.EditTab(callHistoryPanelGeneric.MenuLeftTab);
            callHistoryPanel.Manage = this;
            _gridMain.Children.Add(callHistoryPanelGeneric.GridContent);

            /// Create directory panel
            directoryPanel = new DirectoryPanel(true, _addContactPopUp);
            directory_panel = new DoublePanelGeneric("tab_contact", true, MenuLeft.NameElement.directory, directoryPanel);
            directoryPanel.Manage = this;
            _gridMain.Children.Add(directory_panel.GridContent);
            // Gives the popup the directory's refresh method as a callback, so the personal list
            // reloads after a contact is saved.
            _addContactPopUp.refreshFunction = directoryPanel.RefreshListPerso;
            _addContactPopUp.Directory = directoryPanel;
            // Shows the directory panel first, matching the default tab selected below.
            directory_panel.Show();

            /// Create fax panel
            faxPanel = new FaxPanel();
            fax_panel = new DoublePanelGeneric("tab_fax", false, MenuLeft.NameElement.fax, faxPanel);
            faxPanel.MenuLeftTab = fax_panel.MenuLeftTab;
            faxPanel.Manage = this;
            _gridMain.Children.Add(fax_panel.GridContent);
            faxPanel.Resize();

            /// Create supervision panel
            supervisionPanel = new SupervisionPanel(editButtonPopUp)
            {
                Manage = this
            };
            supervision_panel = new SimplePanelGeneric("tab_supervision", false, MenuLeft.NameElement.supervision, supervisionPanel);
            supervisionPanel.MenuLeftTab = supervision_panel.MenuLeftTab;
            _gridMain.Children.Add(supervision_panel.GridContent);

            // Lets the dial panel read the last outgoing call from the history panel through a
            // delegate instead of a direct reference.
            dialPanel.GetLastOutgoing = callHistoryPanel.GetLastOutgoingCall;

            /// List tab panel
            list_tab.Add(callHistoryPanelGeneric.MenuLeftTab);
            list_tab.Add(mevo_panel.MenuLeftTab);
            list_tab.Add(fax_panel.MenuLeftTab);
            list_tab.Add(directory_panel.MenuLeftTab);
            list_tab.Add(supervision_panel.MenuLeftTab);
            list_tab.Add(dialPanelGeneric.MenuLeftTab);
            list_tab.Add(settingPanelGeneric.MenuLeftTab);

            /// Create menu left, popups
            menuLeft = new MenuLeft(_gridMain, list_tab, callPanel, this);
            _gridMain.Children.Add(menuLeft.GridContent);

            // Popups are added after the panels and the menu. With equal ZIndex, later Grid
            // children draw on top, so the popups cover the panels.
            _gridMain.Children.Add(divertPopUp.GridBackground);
            _gridMain.Children.Add(_addContactPopUp.GridBackground);
            _gridMain.Children.Add(_audioPopUp.GridBackground);
            _gridMain.Children.Add(_forwardPopUp.GridBackground);
            _gridMain.Children.Add(_infoPopUp.GridBackground);
            _gridMain.Children.Add(editButtonPopUp.GridBackground);
            _gridMain.Children.Add(supWaitPopUp.GridBackground);
            _gridMain.Children.Add(supervisionPopUp.GridBackground);
            _gridMain.Children.Add(transfertPopUp.GridBackground);

            // Puts the audio and forward popups in columns 1 and 2 of the main grid. The other
            // popups stay in column 0.
            Grid.SetColumn(_audioPopUp.GridBackground, 1);
            Grid.SetColumn(_forwardPopUp.GridBackground, 2);

            /// Default menu left element
            menuLeft.SelectTab(MenuLeft.NameElement.directory);

            settingPanel.SetComboBoxValue(); //init combobox settings

            // Timer refresh mevo history 
            dispatcher_timer.Tick += DispatcherTimer_Tick;
            // The stored value is a double, and Convert.ToInt32 rounds it to whole seconds. For
            // example, 30.0 gives a tick every 30 seconds.
            dispatcher_timer.Interval = new TimeSpan(0, 0,
                Convert.ToInt32(Tools.Inst.GetDoubleDB(Tools.table.user_param, "refresh_mevo_history_time")));
            dispatcher_timer.Start();
        }
        catch (Exception e)
        {
            Message.Error("(ManagePanel:ManagePanel)", e);
        }
    }

#pragma warning disable CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Audio_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    /// <summary>
    /// OnOnline attaches this to the audio icon's MouseLeftButtonDown, so it fires on press despite
    /// its name. It opens the audio popup.
    /// </summary>
    private void Audio_MouseUp(object sender, MouseEventArgs e)
#pragma warning restore CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Audio_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    {
        _audioPopUp.Show();
    }

#pragma warning disable CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Forward_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    /// <summary>
    /// Opens the forward popup, which sits in column 2 of the main grid.
    /// </summary>
    private void Forward_MouseUp(object sender, MouseEventArgs e)
#pragma warning restore CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Forward_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    {
        _forwardPopUp.Show();
    }

    private void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        RefreshMevoHistory();
    }

    /// <summary>
    /// Runs only once per online period. It fills the profile from Tools.Inst.LineInfo, rebuilds
    /// the icons, refreshes the bookmark and starts each panel's background refresh. It then
    /// notifies the settings panel, selects the directory tab and sets the online flag last.
    /// </summary>
    public void OnOnline()
    {
        if (!_isOnline)
        {
            company.Content = Tools.Inst.WindowsApi.Company;
            name.Content = Tools.Inst.LineInfo.firstname + " " + Tools.Inst.LineInfo.lastname;

            Tools.Inst.ExportBookmark();

            /// Create number viewbox
            grid_number.Children.OfType<Viewbox>().ToList().ForEach(grid_number.Children.Remove);
            grid_disconnect.Children.OfType<Viewbox>().ToList().ForEach(grid_disconnect.Children.Remove);
            var viewBox = Tools.Inst.GetViewbox("number");
            viewBox.Height = 22;
            viewBox.Margin = new Thickness(0, -5, 0, 0);
            grid_number.Children.Add(viewBox);
            Grid.SetRow(viewBox, 0);
            Grid.SetColumn(viewBox, 0);

            /// Display informations in profile info
            number.Content = Tools.Inst.FormatNumberToNational(Tools.Inst.LineInfo.e164.FirstOrDefault()) + " - " + Tools.Inst.LineInfo.s164.FirstOrDefault();
            var text_name = (string)name.Content;
            // The name is first name, space, last name, so "anna smith" gives "A". When both parts
            // are empty, the name is a single space, which counts as whitespace and gives "E".
            acronym.Content = !string.IsNullOrWhiteSpace(text_name) ? text_name[0].ToString().ToUpper() : "E";

            /// Create audio viewbox
            var audio_viewBox = Tools.Inst.GetViewbox("audios");
            audio_viewBox.Height = 40;
            audio_viewBox.Cursor = Cursors.Hand;
            audio_viewBox.Margin = new Thickness(0, 0, 0, 0);
            audio_viewBox.ToolTip = Tools.Inst.GetStringDB(Tools.table.language, "telephony_tooltip");
            // Opens the audio popup on button press; the icon sits in column 2 of the disconnect
            // grid.
            audio_viewBox.MouseLeftButtonDown += Audio_MouseUp;
            grid_disconnect.Children.Add(audio_viewBox);
            Grid.SetRow(audio_viewBox, 0);
            Grid.SetColumn(audio_viewBox, 2);

            /// Create disconnect viewbox
            var disconnect_viewBox = Tools.Inst.GetViewbox("disconnect");
            disconnect_viewBox.Height = 40;
            disconnect_viewBox.Cursor = Cursors.Hand;
            disconnect_viewBox.Margin = new Thickness(0, 0, 0, 0);
            disconnect_viewBox.ToolTip = Tools.Inst.GetStringDB(Tools.table.language, "disconnect_tooltip");
            // The disconnect icon goes in column 4 of the same grid, and pressing it tears down
            // the session.
            disconnect_viewBox.MouseLeftButtonDown += Disconnect_MouseUp;
            grid_disconnect.Children.Add(disconnect_viewBox);
            Grid.SetRow(disconnect_viewBox, 0);
            Grid.SetColumn(disconnect_viewBox, 4);

            // display bookmark
            if(dialPanel != null && dialPanel.Bookmark != null)
            {
                dialPanel.Bookmark.Refresh();
            }

            /// Refresh list contacts
            try
            {
                Message.Debug("(ManagePanel::OnOnline) let's call GetContactUser webservice");

                if (directoryPanel != null)
                {
                    // RunWorkerAsync throws InvalidOperationException on a worker that is already
                    // busy, so each start is skipped while a previous run is in progress.
                    if (!directoryPanel.RefreshCompany.IsBusy)
                    {
                        directoryPanel.RefreshCompany?.RunWorkerAsync();
                    }
                    
                    if (!directoryPanel.RefreshUser.IsBusy)
                    {
                        directoryPanel.RefreshUser?.RunWorkerAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Message.Error("(ManagePanel:OnOnline)", e);
            }

            /// Refresh call history (with marker)
            try
            {
                Message.Debug("(ManagePanel::OnOnline) let's call GetIncomingCall and GetOutgoingCall webservice");

                if (callHistoryPanel != null)
                {
                    // Starts the call history refresh through the CallHistoryPanel property, which
                    // returns the same field that was just checked.
                    if (! CallHistoryPanel.RefreshWithoutMarker.IsBusy)
                    {
                        CallHistoryPanel.RefreshWithoutMarker?.RunWorkerAsync();    
                    }
                }
            }
            catch (Exception e)
            {
                Message.Error("(ManagePanel:OnOnline)", e);
            }

            /// Refresh fax
            try
            {
                Message.Debug("(ManagePanel::OnOnline) let's GetIncomingFax and GetOutgoingFax webservice");

                if (faxPanel != null)
                {
                    // Starts the fax panel's normal refresh unless one is already running.
                    if (!faxPanel.RefreshNormal.IsBusy)
                    {
                        faxPanel.RefreshNormal?.RunWorkerAsync();    
                    }
                }
            }
            catch (Exception e)
            {
                Message.Error("(ManagePanel:OnOnline)", e);
            }

            try
            {
                Message.Debug("(ManagePanel::OnOnline) let's call get_mevo webservice");

                if (mevoPanel != null)
                {
                    // Starts the mevo panel's normal refresh unless one is already running.
                    if (!mevoPanel.RefreshNormal.IsBusy)
                    {
                        mevoPanel.RefreshNormal?.RunWorkerAsync();    
                    }
                }
            }
            catch (Exception e)
            {
                Message.Error("(ManagePanel:OnOnline)", e);
            }

            // The settings panel is told about the online state after the data refreshes have been
            // started.
            if (settingPanel != null)
            {
                settingPanel.OnOnline();
            }

            if (menuLeft != null)
            {
                menuLeft.SelectTab(MenuLeft.NameElement.directory);    
            }
            
            _isOnline = true;
        }
    }


#pragma warning disable CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Disconnect_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    /// <summary>
    /// Stops the timer first so that no refresh starts during teardown. It then disconnects the
    /// current main window and clears the API session. It records from_disconnect in the registry,
    /// replaces the application's main window with a new one holding a fresh LoginWindow, and stops
    /// Amsip.
    /// </summary>
    private void Disconnect_MouseUp(object sender, MouseEventArgs e)
#pragma warning restore CS8622 // La nullability du type de paramètre 'sender' dans 'void ManagePanel.Disconnect_MouseUp(object sender, MouseEventArgs e)' ne correspond pas au type du gestionnaire cible 'MouseButtonEventHandler'.
    {
        dispatcher_timer.Stop();
        ((MainWindow)(Application.Current.MainWindow))!.Disconnect();
        Tools.Inst.WindowsApi = null;
        Tools.Inst.SetRegistry("from_disconnect", true);
        Application.Current.MainWindow = new MainWindow();
        ((MainWindow)(Application.Current.MainWindow)).LoginWindow = new LoginWindow();
        Amsip.StopAmsip();
    }

    /// <summary>
    /// Makes three web service calls in a row on the worker thread. The results are packed as
    /// incoming, outgoing, mevo, and the completion handler unpacks them by that index. Any
    /// exception here comes back as e.Error.
    /// </summary>
    private void RefreshMevoHistory_DoWork(object? sender, DoWorkEventArgs e)
    {
        var list_incoming = Tools.Inst.WindowsApi.WebServices.GetIncomingCall().data;
        var list_outgoing = Tools.Inst.WindowsApi.WebServices.GetOutgoingCall().data;
        var new_mevo = Tools.Inst.WindowsApi.WebServices.GetMevo();

        e.Result = new object[] { list_incoming, list_outgoing, new_mevo };
    }

    private void RefreshMevoHistory_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        // Reading Result when Error is set would throw again, so on error it logs and returns,
        // leaving both panels as they were.
        if (e.Error != null)
        {
            Message.Error("(ManagePanel::RefreshMevoHistory_RunWorkerCompleted)", e.Error);
            return;
        }

        var result = (object[]) e.Result;
        // These casts must match the types that DoWork puts in each array slot.
        callHistoryPanel.Initialize((List<DataInCall>)result[0], (List<DataOutCall>)result[1]);
        mevoPanel.Initialize((Mevo)result[2]);
    }

    /// <summary>
    /// Starts a background fetch only while online, with a web services object present and no fetch
    /// already running. A timer tick that lands during a slow fetch is skipped rather than queued.
    /// </summary>
    public void RefreshMevoHistory()
    {
        if (_isOnline)
        {
            try
            {
                if (Tools.Inst.WindowsApi.WebServices != null)
                {
                    if (!refreshMevoHistory.IsBusy)
                    {
                        refreshMevoHistory.RunWorkerAsync();
                    }
                }
            }
            catch (WindowMessage w)
            {
                Message.Error("(ManagePanel::RefreshMevoHistory)", w);
            }
            catch (Exception e)
            {
                Message.Error("(ManagePanel::RefreshMevoHistory)", e);
            }
        }
    }

    /// <summary>
    /// Passes the event straight to the settings panel.
    /// </summary>
    public void OnDisconnect()
    {
        settingPanel.OnDisconnect();
    }

    /// <summary>
    /// Passes the event straight to the settings panel.
    /// </summary>
    public void OnConnect()
    {
        settingPanel.OnConnect();
    }

    /// <summary>
    /// Runs once per online period. It blanks the profile labels, switches the menu to the settings
    /// tab and clears the panels and popups that hold data. It resets the flag last so OnOnline can
    /// run again.
    /// </summary>
    public void OnOffline()
    {
        if (_isOnline)
        {
            company.Content = string.Empty;
            name.Content = string.Empty;
            number.Content = string.Empty;
            
            menuLeft.SelectTab(MenuLeft.NameElement.setting);

            settingPanel.OnOffline();
            directoryPanel.Clear();
            callHistoryPanel.Clear();
            mevoPanel.Clear();
            faxPanel.Clear();
            
            divertPopUp.Clear();
            _infoPopUp.Clear();
            
            _isOnline = false;
        }
    }

    /// <summary>
    /// The constructor passes this to each SettingPanel as a delegate. It resizes the menu, the
    /// panel wrappers, the call panel, the divert popup and the information popup.
    /// </summary>
    public void Resize()
    {
        menuLeft.Resize();
        directory_panel.Resize();
        mevo_panel.Resize();
        dialPanelGeneric.Resize();
        callHistoryPanelGeneric.Resize();
        settingPanelGeneric.Resize();
        callPanel.Resize();
        fax_panel.Resize();

        divertPopUp.Resize();
        _infoPopUp.Resize(); 
    }


    /// <summary>
    /// Passes the active calls to the call panel first, then refreshes the panel for the call the
    /// menu marks as active. Once nothing is ringing, the divert popup is hidden.
    /// </summary>
    public void Refresh(List<CallInfo> active_call)
    {
        callPanel.ManageListCall(active_call);

        callPanel.Refresh(menuLeft.NameActiveCall);

        if (!callPanel.IsRinging())
        {
            divertPopUp.Hide();
        }
    }
}
