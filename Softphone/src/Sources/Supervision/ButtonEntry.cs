using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using jalnorel;
using jalnorel.WebServices;
using Softphone.Sources.Calls;
using softphone.UIElementEdit;
using CallInfo = jalnorel.WindowsApi.CallInfo;

namespace softphone.Sources.Supervision
{
    /// <summary>
    /// Un bouton de supervision de l'onglet téléphone : sa couleur suit l'état de la ligne supervisée ;
    /// un clic transfère l'appel en cours vers l'utilisateur (Supervision) ou ouvre la liste d'attente de la ligne (SupWaitQ).
    /// </summary>
    public class ButtonEntry
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(ButtonEntry)));
        /// <summary>
        /// Titles longer than the fixed button width end in an ellipsis.
        /// </summary>
        private readonly TextBlock _text = new TextBlock { Foreground = ColorEdit.Anthracite, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };

        public ButtonEntry(SupervisionData button, SupWaitPopUp supWaitPopUp, SupervisionPopUp supervisionPopUp)
        {
            Button = button;
            _text.Text = button.GetTitle();
            GridContent = new Border { Child = _text, Background = ColorEdit.White, BorderBrush = ColorEdit.Primary, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Margin = new Thickness(5), Cursor = Cursors.Hand };
            GridContent.MouseLeftButtonUp += (sender, e) =>
            {
                // A wait-queue button always opens its list. A supervision button acts only while
                // a SIP call is current, since its popup works on that call. Any other function is
                // only logged.
                if (button.GetFunction() == "SupWaitQ")
                {
                    supWaitPopUp.Show(button);
                }
                else if (button.GetFunction() == "Supervision" && ManagePanel.Amsip.CurrentSipCall != null)
                {
                    supervisionPopUp.Show(button);
                }
                else
                {
                    Message.Debug("(ButtonEntry::Click) nothing to do for [" + button.label + "] " + button.function);
                }
            };
            Resize();
        }

        public SupervisionData Button { get; }

        public Border GridContent { get; }

        /// <summary>
        /// La ligne du bouton telle que le CTI la nomme dans ses événements : "0I" ou "0M" et la ligne, "0W" et la ligne pour une file ou un parking.
        /// </summary>
        public static string GetExternalLineId(SupervisionData button) => Tools.Inst.FormatButtonLineId(button.GetParams() ?? "");

        /// <summary>
        /// Les appels de la ligne : libre, qui sonne, ou occupée ; une liste d'attente montre le nombre d'appels.
        /// </summary>
        public void Update(CallInfo[] calls)
        {
            // Disconnected calls do not count. No live call gives white. Any ringing call gives
            // orange, even if others are connected. Otherwise the colour is red. A wait-queue
            // button with 3 live calls reads "Title (3)".
            CallInfo[] current = calls.Where(call => call.state != CallInfo.State.DISCONNECTED).ToArray();
            GridContent.Background = current.Length == 0 ? ColorEdit.White : current.Any(call => call.state == CallInfo.State.RINGING) ? ColorEdit.OrangeTransparent : ColorEdit.RedTransparent;
            _text.Text = Button.GetTitle() + (Button.GetFunction() == "SupWaitQ" && current.Length > 0 ? " (" + current.Length + ")" : "");
        }

        public void Resize()
        {
            GridContent.Width = Tools.Inst.GetDoubleDB("supervision_button_width") * Tools.Inst.GetZoom();
            // Height and font size reuse the add-contact popup button settings, so both kinds of
            // button change together.
            GridContent.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height") * Tools.Inst.GetZoom();
            _text.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size") * Tools.Inst.GetZoom();
        }
    }
}
