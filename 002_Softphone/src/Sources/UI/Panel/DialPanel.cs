using System;
using System.Windows;
using System.Windows.Controls;
using Softphone.Sources.Calls;
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// L'onglet téléphone : rappeler le dernier numéro, les favoris, et les boutons de supervision.
    /// </summary>
    public class DialPanel
    {
        private readonly SupWaitPopUp _supWaitPopUp;
        private readonly SupervisionPopUp _supervisionPopUp;
        private readonly Button _buttonRedial = new Button();

        public DialPanel(SupWaitPopUp supWaitPopUp, SupervisionPopUp supervisionPopUp, TransfertSupervisionPopUp transfertPopUp)
        {
            _supWaitPopUp = supWaitPopUp;
            _supervisionPopUp = supervisionPopUp;
            _supWaitPopUp.Bookmark = Bookmark;

            _buttonRedial.Content = Tools.Inst.GetStringDB(Tools.table.language, "dial_redial");
            _buttonRedial.Style = (Style)Application.Current.Resources["RoundedButton"];
            _buttonRedial.Background = ColorEdit.Primary;
            _buttonRedial.Foreground = ColorEdit.White;
            _buttonRedial.HorizontalAlignment = HorizontalAlignment.Left;
            _buttonRedial.Margin = new Thickness(20, 0, 0, 10);
            _buttonRedial.Click += (sender, e) =>
            {
                string number = GetLastOutgoing?.Invoke();
                if (!string.IsNullOrWhiteSpace(number))
                {
                    ManagePanel.CallPanel.ActiveCall.StartCall(number);
                }
            };

            GridContent = new Grid();
            GridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridContent.RowDefinitions.Add(new RowDefinition());
            GridContent.Children.Add(_buttonRedial);
            Grid.SetRow(Bookmark.GridContent, 1);
            GridContent.Children.Add(Bookmark.GridContent);
        }

        public ManagePanel Manage { get; set; }

        /// <summary>Les favoris.</summary>
        public Bookmark Bookmark { get; } = new Bookmark();

        /// <summary>Le dernier numéro appelé (l'historique des appels).</summary>
        public Func<string> GetLastOutgoing { get; set; }

        public Grid GridContent { get; }

        public void Resize()
        {
            _buttonRedial.Height = Tools.Inst.GetDoubleDB("add_contact_popup_button_height") * Tools.Inst.GetZoom();
            _buttonRedial.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size") * Tools.Inst.GetZoom();
        }
    }
}
