using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using jalnorel;
using softphone.UIElementEdit;
using static jalnorel.WindowsApi;

namespace softphone
{
    /// <summary>
    /// Fenêtre de connexion : identifiant, mot de passe et adresse du serveur, retenus selon remember_logins / remember_password.
    /// </summary>
    public class LoginWindow : Window
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(LoginWindow)));
        private readonly TextBoxEdit _login = new TextBoxEdit();
        private readonly PasswordBox _password = new PasswordBox { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TextBoxEdit _server = new TextBoxEdit();
        private readonly CheckBox _rememberLogins = new CheckBox();
        private readonly CheckBox _rememberPassword = new CheckBox();
        private readonly TextBlock _error = new TextBlock { Foreground = ColorEdit.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        private readonly ButtonEdit _buttonConnect = new ButtonEdit("login_connect", ColorEdit.Primary);
        /// <summary>
        /// Tells the Closed handler whether the window closes after a successful login or should
        /// end the application.
        /// </summary>
        private bool _loggedIn;

        /// <summary>La connexion a réussi : l'API CTI connectée et ma ligne.</summary>
        public event Action<WindowsApi, PhoneInfo> LoggedIn;

        public LoginWindow()
        {
            Title = Tools.AppName;
            SizeToContent = SizeToContent.Height;
            Width = Tools.Inst.GetDoubleDB("login_window_width") * Tools.Inst.GetZoom();
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = ColorEdit.Beige;
            FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_font_size") * Tools.Inst.GetZoom();

            StackPanel form = new StackPanel { Margin = new Thickness(30) };
            form.Children.Add(new TextBlock
            {
                Text = Tools.Inst.GetStringDB(Tools.table.language, "login_title"),
                Foreground = ColorEdit.Primary,
                FontWeight = FontWeights.Medium,
                FontFamily = (FontFamily)Application.Current.Resources["Montserrat"],
                FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * Tools.Inst.GetZoom(),
                Margin = new Thickness(0, 0, 0, 20)
            });
            AddField(form, "login_user", _login);
            AddField(form, "login_password", _password);
            AddField(form, "login_server", _server);
            _rememberLogins.Content = Tools.Inst.GetStringDB(Tools.table.language, "login_remember_logins");
            _rememberPassword.Content = Tools.Inst.GetStringDB(Tools.table.language, "login_remember_password");
            _rememberLogins.Style = _rememberPassword.Style = (Style)Application.Current.Resources["RoundCheckBoxStyle"];
            _rememberLogins.Margin = _rememberPassword.Margin = new Thickness(0, 10, 0, 0);
            form.Children.Add(_rememberLogins);
            form.Children.Add(_rememberPassword);
            _error.Margin = new Thickness(0, 10, 0, 0);
            form.Children.Add(_error);

            _buttonConnect.Margin = new Thickness(0, 20, 0, 0);
            _buttonConnect.Cursor = Cursors.Hand;
            _buttonConnect.IsDefault = true;
            _buttonConnect.Click += (sender, e) => Connect();
            form.Children.Add(_buttonConnect);
            Content = form;

            _rememberLogins.IsChecked = Tools.Inst.GetBoolRegistry("remember_logins");
            _rememberPassword.IsChecked = Tools.Inst.GetBoolRegistry("remember_password");
            // Saved login and password are restored only if their remember box was saved checked.
            // The server is always restored, falling back to the user_param default when blank.
            _login.Text = _rememberLogins.IsChecked == true ? Tools.Inst.GetStrRegistry("login") : "";
            _password.Password = _rememberPassword.IsChecked == true ? Tools.Inst.GetStrRegistry("password") : "";
            string server = Tools.Inst.GetStrRegistry("server");
            _server.Text = string.IsNullOrWhiteSpace(server) ? Tools.Inst.GetStringDB(Tools.table.user_param, "server") : server;

            Closed += (sender, e) =>
            {
                if (!_loggedIn)
                {
                    Application.Current.Shutdown();
                }
            };
            // Connexion automatique avec les identifiants retenus, sauf après une déconnexion volontaire.
            Loaded += (sender, e) =>
            {
                // Runs once on load; a failed attempt shows the error and leaves the form for
                // manual entry.
                if (_rememberPassword.IsChecked == true && _password.Password.Length > 0 && !Tools.Inst.GetBoolRegistry("from_disconnect") && !Tools.Inst.GetBoolRegistry("not_reconnect"))
                {
                    Connect();
                }
            };
        }

        private static void AddField(StackPanel form, string label, Control field)
        {
            form.Children.Add(new TextBlock { Text = Tools.Inst.GetStringDB(Tools.table.language, label), Foreground = ColorEdit.Anthracite, Margin = new Thickness(0, 10, 0, 5) });
            // Every field gets the same stored height, multiplied by zoom.
            field.Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form") * Tools.Inst.GetZoom();
            form.Children.Add(field);
        }

        private async void Connect()
        {
            _error.Visibility = Visibility.Collapsed;
            // Disabled for the whole attempt so a second click, or Enter via IsDefault, cannot
            // start a parallel connection; finally re-enables it.
            _buttonConnect.IsEnabled = false;
            // Login and server are trimmed; the password is sent exactly as typed.
            string login = _login.Text.Trim();
            string password = _password.Password;
            string server = _server.Text.Trim();
            try
            {
                WindowsApi api = new WindowsApi();
                // The call runs on the thread pool so the UI stays responsive. After the await the
                // code is back on the UI thread and may touch controls.
                PhoneInfo line = await System.Threading.Tasks.Task.Run(() => api.ConnectAsync(server, login, password));

                // Written only after success, so a failed attempt keeps the previous values. An
                // unchecked box stores an empty login or password, erasing the saved one.
                Tools.Inst.SetRegistry("remember_logins", _rememberLogins.IsChecked == true);
                Tools.Inst.SetRegistry("remember_password", _rememberPassword.IsChecked == true);
                Tools.Inst.SetRegistry("login", _rememberLogins.IsChecked == true ? login : "");
                Tools.Inst.SetRegistry("password", _rememberPassword.IsChecked == true ? password : "");
                Tools.Inst.SetRegistry("server", server);
                // Clearing from_disconnect lets the next start auto-connect, if the other
                // conditions in Loaded hold.
                Tools.Inst.SetRegistry("from_disconnect", false);

                // Must be set before Close, otherwise the Closed handler shuts the application
                // down.
                _loggedIn = true;
                LoggedIn?.Invoke(api, line);
                Close();
            }
            catch (WindowMessage ex)
            {
                Message.Error("(LoginWindow::Connect) login refused : ", ex);
                // 401 Unauthorized shows the wrong-password text; any other code shows the
                // exception's own message.
                ShowError(ex.Code == HttpStatusCode.Unauthorized ? Tools.Inst.GetStringDB(Tools.table.language, "login_error_password") : ex.Message);
            }
            catch (Exception ex)
            {
                Message.Error("(LoginWindow::Connect) login failed : ", ex);
                ShowError(Tools.Inst.GetStringDB(Tools.table.language, "login_error_server") + " " + ex.Message);
            }
            finally
            {
                _buttonConnect.IsEnabled = true;
            }
        }

        private void ShowError(string message)
        {
            _error.Text = message;
            _error.Visibility = Visibility.Visible;
        }
    }
}
