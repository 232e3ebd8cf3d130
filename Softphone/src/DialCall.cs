using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using jalnorel;
using Softphone.Sources.Calls;
using softphone.UIElementEdit;

namespace softphone
{
    /// <summary>
    /// Le clavier du panneau d'appels : le numéro, les touches, le bouton d'appel, et en communication le bouton DTMF.
    /// </summary>
    public class DialCall
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(DialCall)));
        private readonly CallPanel _callPanel;
        private readonly TextBoxEdit _textBoxDial = new TextBoxEdit();
        private readonly UniformGrid _keys = new UniformGrid { Columns = 3, Margin = new Thickness(20, 10, 20, 10) };

        public DialCall(CallPanel callPanel)
        {
            _callPanel = callPanel;
            _textBoxDial.Margin = new Thickness(20, 20, 20, 0);
            _textBoxDial.HorizontalContentAlignment = HorizontalAlignment.Center;
            _textBoxDial.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    OnClick();
                }
            };
            foreach (string key in new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" })
            {
                Button button = new Button { Content = key, Margin = new Thickness(4), Background = ColorEdit.Beige, Style = (Style)Application.Current.Resources["RoundedButton"] };
                button.Click += (sender, e) => _textBoxDial.Text += key;
                _keys.Children.Add(button);
            }

            BorderCallButton = NewButton("call", ColorEdit.Primary);
            BorderDTMFButton = NewButton("dtmf", ColorEdit.Anthracite);
            BorderDTMFButton.Visibility = Visibility.Collapsed;

            GridContent = new Grid();
            StackPanel stack = new StackPanel();
            stack.Children.Add(_textBoxDial);
            stack.Children.Add(_keys);
            stack.Children.Add(BorderCallButton);
            stack.Children.Add(BorderDTMFButton);
            GridContent.Children.Add(stack);
        }

        public Grid GridContent { get; }

        /// <summary>Appelle le numéro saisi.</summary>
        public Border BorderCallButton { get; }

        /// <summary>En communication : envoie les chiffres saisis en DTMF.</summary>
        public Border BorderDTMFButton { get; }

        public string Number => _textBoxDial.Text.Trim();

        public void ClearTextBoxDial()
        {
            _textBoxDial.Text = "";
        }

        public void Resize()
        {
            double zoom = Tools.Inst.GetZoom();
            _textBoxDial.Height = Tools.Inst.GetDoubleDB("add_contact_popup_textbox_form") * zoom;
            _textBoxDial.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_font_size") * zoom;
            _keys.Height = Tools.Inst.GetDoubleDB("dial_keys_height") * zoom;
            BorderCallButton.Height = BorderDTMFButton.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height") * zoom;
        }

        private Border NewButton(string image, System.Windows.Media.Brush background)
        {
            Border border = new Border { Background = background, CornerRadius = new CornerRadius(10), Margin = new Thickness(20, 0, 20, 0), Cursor = Cursors.Hand, Child = Tools.Inst.GetViewbox(image) };
            border.MouseLeftButtonUp += (sender, e) => OnClick();
            return border;
        }

        /// <summary>
        /// En mode DTMF, les chiffres partent dans l'appel en cours ; sinon le numéro est appelé.
        /// </summary>
        private void OnClick()
        {
            if (Number.Length == 0)
            {
                return;
            }
            SipCall call = ManagePanel.Amsip.CurrentSipCall;
            if (_callPanel.ActiveCall.ModeDtmf && call != null)
            {
                Message.Debug("(DialCall::OnClick) DTMF [" + Number + "]");
                foreach (char digit in Number)
                {
                    ManagePanel.Amsip.AmsipSessionDtmf(call, digit);
                }
            }
            else
            {
                _callPanel.ActiveCall.StartCall(Number);
            }
            ClearTextBoxDial();
        }
    }
}
