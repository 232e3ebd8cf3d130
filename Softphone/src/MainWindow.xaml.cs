/*
 * Builds the main window's header and grid, then waits for LoginWindow to raise LoggedIn. At login
 * it stores the CTI connection and line in Tools.Inst, creates ManagePanel over the grid and
 * subscribes to the API's line-call, connection, information and supervision events. Each event
 * handler moves onto the UI thread with Dispatcher.Invoke and forwards to ManagePanel or its
 * panels. Line calls reach RefreshCalls from the CTI event when ActiveCTI is false and from Amsip
 * otherwise, and the same pass opens a browser sheet for each newly seen call. Disconnect
 * unsubscribes and sets a flag so the Closing handler lets the window really close instead of
 * minimizing or exiting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using jalnorel;
using Softphone.Sources.Calls;
using softphone.UIElementEdit;
using softphone.CustomCommand;
using ToastNotifications;
using ToastNotifications.Core;
using static jalnorel.WindowsApi;

namespace softphone
{
    /// <summary>
    /// Fenêtre principale : l'en-tête du profil et la grille où ManagePanel construit les panneaux après la connexion.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(MainWindow)));
        private readonly Grid _gridMain;
        private readonly Label _company = new Label();
        private readonly Label _name = new Label();
        private readonly Label _number = new Label();
        private readonly Label _acronym = new Label();
        private readonly Ellipse _ellipseProfile = new Ellipse();
        private readonly Grid _gridNumber = new Grid();
        private readonly Grid _gridDisconnect = new Grid();
        private ManagePanel _manage;
        private LoginWindow _loginWindow;
        /// <summary>
        /// Set only by Disconnect, just before Close, so MainWindow_Closing lets that close through
        /// instead of applying the closing setting.
        /// </summary>
        private bool _disconnecting;
        /// <summary>
        /// Call ids whose CRM sheet has already been opened; RefreshCalls trims it to the listed
        /// calls, so each call opens its sheet at most once while it stays in the list.
        /// </summary>
        private readonly HashSet<ulong> _sheets = new HashSet<ulong>();

        /// <summary>Vrai : les appels passent par le softphone (SIP) ; faux : le poste de bureau est piloté (CTI).</summary>
        public static bool ActiveCTI { get; set; }

        /// <summary>Les appels de ma ligne.</summary>
        public static List<CallInfo> ActiveCallList { get; set; } = new List<CallInfo>();

        /// <summary>Nombre d'appels SIP en cours.</summary>
        public static int CallSip { get; set; }

        /// <summary>
        /// Static toast notifier that OnInformation uses, so one instance serves the whole
        /// application.
        /// </summary>
        public static Notifier Notifier { get; } = new Notifier();

        public MainWindow()
        {
            InitializeComponent();
            Title = Tools.AppName;
            // The XAML content must be a Grid, or this cast throws. It gets four equal columns and
            // three rows: row 0 is the header, whose height Resize sets, and row 2 sizes to its
            // content.
            _gridMain = (Grid)Content;
            _gridMain.Background = ColorEdit.Beige;
            _gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            _gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            _gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            _gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            _gridMain.RowDefinitions.Add(new RowDefinition());
            _gridMain.RowDefinitions.Add(new RowDefinition());
            _gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid header = new Grid { Background = ColorEdit.White };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition());
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The header sits in row 0 across all four columns. Its columns hold the avatar, the
            // profile texts, the number, a stretching gap and the disconnect area.
            Grid.SetColumnSpan(header, 4);
            _gridMain.Children.Add(header);

            _ellipseProfile.Fill = ColorEdit.Primary;
            _ellipseProfile.Margin = new Thickness(10);
            _acronym.Foreground = ColorEdit.White;
            _acronym.HorizontalAlignment = HorizontalAlignment.Center;
            _acronym.VerticalAlignment = VerticalAlignment.Center;
            // The ellipse and the acronym share column 0, so the initials are drawn centred over
            // the circle.
            header.Children.Add(_ellipseProfile);
            header.Children.Add(_acronym);

            StackPanel profile = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            _name.Foreground = ColorEdit.Primary;
            _name.FontWeight = FontWeights.Medium;
            _company.Foreground = ColorEdit.Anthracite;
            profile.Children.Add(_name);
            profile.Children.Add(_company);
            Grid.SetColumn(profile, 1);
            header.Children.Add(profile);

            _gridNumber.VerticalAlignment = VerticalAlignment.Center;
            _gridNumber.Margin = new Thickness(20, 0, 0, 0);
            _gridNumber.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _gridNumber.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _number.Foreground = ColorEdit.Anthracite;
            Grid.SetColumn(_number, 1);
            _gridNumber.Children.Add(_number);
            Grid.SetColumn(_gridNumber, 2);
            header.Children.Add(_gridNumber);

            _gridDisconnect.VerticalAlignment = VerticalAlignment.Center;
            _gridDisconnect.Margin = new Thickness(0, 0, 10, 0);
            for (int i = 0; i < 5; i++)
            {
                // Even indexes get Auto and odd ones 10 pixels, giving Auto, 10, Auto, 10, Auto:
                // three content columns separated by fixed gaps.
                _gridDisconnect.ColumnDefinitions.Add(new ColumnDefinition { Width = i % 2 == 0 ? GridLength.Auto : new GridLength(10) });
            }
            Grid.SetColumn(_gridDisconnect, 4);
            header.Children.Add(_gridDisconnect);

            // Resize must run after the header row exists, because it sets RowDefinitions[0].
            Resize();
            Closing += MainWindow_Closing;
        }

        public ManagePanel Manage => _manage;

        /// <summary>
        /// La fenêtre de connexion ; une connexion réussie ouvre cette fenêtre.
        /// </summary>
        public LoginWindow LoginWindow
        {
            get => _loginWindow;
            set
            {
                _loginWindow = value;
                // OnLogin is subscribed before the login window is shown, so a successful login
                // always reaches this window.
                _loginWindow.LoggedIn += OnLogin;
                _loginWindow.Show();
            }
        }

        /// <summary>
        /// Fermer la fenêtre la réduit dans la barre des tâches ("taskbar") ou quitte l'application ("exit").
        /// </summary>
        public void EditClosing(string closing)
        {
            // Saved in the registry and read back by MainWindow_Closing at each close, so the
            // choice applies at once.
            Tools.Inst.SetRegistry("closing", closing);
        }

        /// <summary>
        /// Déconnexion : l'API CTI est fermée et cette fenêtre aussi.
        /// </summary>
        public void Disconnect()
        {
            Message.Info("(MainWindow::Disconnect)");
            WindowsApi api = Tools.Inst.WindowsApi;
            if (api != null)
            {
                // The handlers are removed before DisconnectAsync so that no later event reaches a
                // closing window. The disconnect task is not awaited.
                api.LineCallsChanged -= OnLineCalls;
                api.ConnectionChanged -= OnConnection;
                api.InformationReceived -= OnInformation;
                api.SupervisedCallsChanged -= OnSupervisedCalls;
                _ = api.DisconnectAsync();
            }
            // _manage is still null if Disconnect runs before any login.
            _manage?.OnOffline();
            // This must be set before Close. Otherwise MainWindow_Closing would cancel the close
            // and minimize, or shut down the whole application.
            _disconnecting = true;
            Close();
        }

        private void OnLogin(WindowsApi api, PhoneInfo line)
        {
            Tools.Inst.WindowsApi = api;
            Tools.Inst.LineInfo = line;
            // Chooses SIP mode for this line. The value gates both OnLineCalls and the start of
            // Amsip below.
            ActiveCTI = Tools.Inst.ValidateToCallCTI(line.line_id_select);
            Message.Info("(MainWindow::OnLogin) line [" + line.full_line_id_select + "] softphone SIP [" + ActiveCTI + "]");
            Tools.Inst.UpdateBookmarkStorage();

            // ManagePanel is built before the API events are subscribed, because every handler
            // dereferences _manage.
            _manage = new ManagePanel(_gridMain, _company, _name, _number, _acronym)
            {
                GridNumber = _gridNumber,
                GridDisconnect = _gridDisconnect,
                EllipseProfile = _ellipseProfile,
                MainWindow = this
            };
            api.LineCallsChanged += OnLineCalls;
            api.ConnectionChanged += OnConnection;
            api.InformationReceived += OnInformation;
            api.SupervisedCallsChanged += OnSupervisedCalls;
            // Asks for the line's current call info without awaiting the task.
            _ = api.Mqtt.RcGetCallInfoAsync(api.Mqtt.LineId);

            // The window is shown first; then ManagePanel switches to online and the dial buttons
            // refresh.
            Show();
            _manage.OnOnline();
            _manage.DialPanel.RefreshButtons();
            if (ActiveCTI)
            {
                ManagePanel.Amsip.StartAmsip();
            }

            // A number left in the registry under uri_number is dialled once. It is deleted before
            // the call starts, so a later login does not dial it again.
            string number = Tools.Inst.GetStrRegistry("uri_number");
            if (!string.IsNullOrWhiteSpace(number))
            {
                Tools.Inst.DeleteRegistry("uri_number");
                ManagePanel.CallPanel.ActiveCall.StartCall(number);
            }
        }

        /// <summary>
        /// Les appels de ma ligne, donnés par amsip en mode softphone, par le CTI sinon.
        /// </summary>
        public void RefreshCalls(List<CallInfo> calls)
        {
            ActiveCallList = calls;
            // Drops ids of calls that are no longer listed. Example: _sheets holds {1, 2} and the
            // calls have ids 2 (active) and 3 (ringing). Id 1 is dropped, 2 stays and its sheet is
            // not reopened, and 3 is added and its sheet opens.
            _sheets.IntersectWith(calls.Select(call => call.callId));
            // HashSet.Add returns false for an id already present, so only new calls that are not
            // disconnected open a sheet. ToList runs the whole filter before ForEach starts.
            calls.Where(call => call.state != CallInfo.State.DISCONNECTED && _sheets.Add(call.callId)).ToList().ForEach(OpenSheet);
            _manage?.Refresh(calls);
        }

        /// <summary>
        /// La fiche CRM d'un nouvel appel s'ouvre dans le navigateur, comme les autres réglages le disent
        /// (link_activate, link_type : entrants, sortants ou les deux, link_url dont les tags %caller%, %called% et %callid% sont
        /// l'appelant, l'appelé et l'id de l'appel, link_format_number : les numéros en national ou en international).
        /// </summary>
        private static void OpenSheet(CallInfo call)
        {
            double type = Tools.Inst.GetDoubleRegistry("link_type");
            string url = Tools.Inst.GetStrRegistry("link_url");
            // link_type picks the direction. At 0 or below, outgoing calls (myInfoIscaller) are
            // skipped; at 1, incoming calls are skipped; any other value lets both through.
            if (!Tools.Inst.GetBoolRegistry("link_activate") || string.IsNullOrWhiteSpace(url) || (type <= 0 && call.myInfoIscaller) || (type == 1 && !call.myInfoIscaller))
            {
                return;
            }
            // Numbers are written in E.164 when link_format_number is 1, and in national format
            // for any other value.
            Func<string, string> format = number => Tools.Inst.GetDoubleRegistry("link_format_number") == 1 ? Tools.Inst.FormatNumberToE164(number) : Tools.Inst.FormatNumberToNationalFormat(number);
            // My number is the first E.164 entry of the line, or null if the line has none.
            string mine = format(Tools.Inst.LineInfo.e164.FirstOrDefault()), other = format(call.otherInfoNumber);
            // The tags swap with the direction. On an outgoing call %caller% is my number and
            // %called% the other party; on an incoming call it is the reverse.
            url = url.Replace("%caller%", call.myInfoIscaller ? mine : other).Replace("%called%", call.myInfoIscaller ? other : mine).Replace("%callid%", call.callId.ToString());
            // UseShellExecute makes the system open the URL with its default handler, such as the
            // browser.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void OnLineCalls(List<CallInfo> calls)
        {
            // In SIP mode Amsip feeds RefreshCalls itself, so the CTI line-call event is ignored.
            if (!ActiveCTI)
            {
                // Invoke runs the refresh on the window's UI thread and blocks the raising thread
                // until it finishes.
                Dispatcher.Invoke(() => RefreshCalls(calls));
            }
        }

        /// <summary>
        /// Les appels d'une ligne supervisée, d'une file ou d'un parking : les boutons de supervision et la liste d'attente affichée
        /// de cette ligne les suivent, sans les appels terminés.
        /// </summary>
        private void OnSupervisedCalls(CallInfo[] calls, string lineId)
        {
            Dispatcher.Invoke(() =>
            {
                _manage.DialPanel.UpdateSupervision(calls, lineId);
                // The wait list is updated only while its popup is shown, and it gets only calls
                // that are not disconnected. The supervision buttons receive every call.
                if (ManagePanel.supWaitPopUp.IsShow)
                {
                    ManagePanel.supWaitPopUp.Update(calls.Where(call => call.state != CallInfo.State.DISCONNECTED).ToArray(), lineId);
                }
            });
        }

        private void OnConnection(bool connected)
        {
            Dispatcher.Invoke(() =>
            {
                Message.Info("(MainWindow::OnConnection) connected [" + connected + "]");
                // The lost-connection overlay is added to the grid on the first event only,
                // because adding a child that is already present would throw.
                if (!_gridMain.Children.Contains(_manage.LostConnectionPopUp.GridBackground))
                {
                    _gridMain.Children.Add(_manage.LostConnectionPopUp.GridBackground);
                }
                if (connected)
                {
                    _manage.LostConnectionPopUp.Hide();
                    _manage.OnOnline();
                    _manage.DialPanel.RefreshButtons();
                }
                else
                {
                    _manage.LostConnectionPopUp.Show();
                    _manage.OnOffline();
                }
            });
        }

        /// <summary>
        /// Messagerie, fax, appel manqué : une notification le dit quelques secondes, et le panneau concerné est rafraîchi.
        /// </summary>
        private void OnInformation(InfoInformation info)
        {
            Dispatcher.Invoke(() =>
            {
                // For a missed call the sender is the name and number joined and trimmed, so a
                // missing name leaves just the number. Other types use fromEvent.
                string from = info.typeEvent == "callmissed" ? (info.alphaEvent + " " + info.numberEvent).Trim() : info.fromEvent;
                string key = "notification_" + info.typeEvent;
                // The text is a format string from the language table under notification_<type>;
                // any {0} in it receives the sender.
                string message = string.Format(Tools.Inst.GetStringDB(Tools.table.language, key), from);
                // The toast lifetime is the user_param value notification_lifetime, read in
                // seconds.
                Notifier.Notify(() => new CustomCommandNotificationInformation(message, new MessageOptions
                {
                    Tag = "information",
                    Lifetime = TimeSpan.FromSeconds(Tools.Inst.GetDoubleDB(Tools.table.user_param, "notification_lifetime"))
                }));
                if (info.typeEvent == "fax")
                {
                    // RunWorkerAsync throws on a busy BackgroundWorker, so a fax that arrives
                    // during a refresh does not start a second one.
                    if (!_manage.FaxPanel.RefreshNormal.IsBusy)
                    {
                        _manage.FaxPanel.RefreshNormal.RunWorkerAsync();
                    }
                }
                else
                {
                    // Every other type, such as voicemail or a missed call, refreshes the
                    // voicemail and history lists.
                    _manage.RefreshMevoHistory();
                }
            });
        }

        private void Resize()
        {
            // Every size comes from the database times the zoom factor. The avatar is the header
            // height minus 20, matching its 10-pixel margin on each side. With a height of 60 and
            // a zoom of 1.5, the row is 90 and the circle 70.
            Width = Tools.Inst.GetDoubleDB("main_window_width") * Tools.Inst.GetZoom();
            Height = Tools.Inst.GetDoubleDB("main_window_height") * Tools.Inst.GetZoom();
            _gridMain.RowDefinitions[0].Height = new GridLength(Tools.Inst.GetDoubleDB("main_window_header_height") * Tools.Inst.GetZoom());
            _ellipseProfile.Width = _ellipseProfile.Height = Tools.Inst.GetDoubleDB("main_window_header_height") * Tools.Inst.GetZoom() - 20;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_disconnecting)
            {
                // A close started by Disconnect is never intercepted.
                return;
            }
            // The value "exit" quits the application. Any other value cancels the close and
            // minimizes the window, which keeps its event handlers live.
            if (Tools.Inst.GetStrRegistry("closing").Equals("exit"))
            {
                Application.Current.Shutdown();
            }
            else
            {
                e.Cancel = true;
                WindowState = WindowState.Minimized;
            }
        }
    }
}
