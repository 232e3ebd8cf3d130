/*
 * Lays out the phone tab as the redial button, a wrap panel of supervision buttons and the
 * bookmarks. RefreshButtons rebuilds the ButtonEntry list from the stored supervisions, subscribes
 * to the MQTT event topic of each distinct line and requests that line's current calls.
 * UpdateSupervision then recolours the buttons of a matching line. The redial button depends on
 * GetLastOutgoing being set from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using jalnorel;
using MQTTnet;
using Softphone.Sources.Calls;
using softphone;
using softphone.Sources.Supervision;
using softphone.UIElementEdit;
using CallInfo = jalnorel.WindowsApi.CallInfo;

namespace Softphone.Sources.UI.Panel
{
    /// <summary>
    /// L'onglet téléphone : rappeler le dernier numéro, les favoris, et les boutons de supervision.
    /// </summary>
    public class DialPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(DialPanel)));
        private readonly WrapPanel _buttons = new WrapPanel { Margin = new Thickness(15, 0, 15, 10) };
        private List<ButtonEntry> _entries = new List<ButtonEntry>();
        private readonly SupWaitPopUp _supWaitPopUp;
        private readonly SupervisionPopUp _supervisionPopUp;
        private readonly ButtonEdit _buttonRedial = new ButtonEdit("dial_redial", ColorEdit.Primary);

        public DialPanel(SupWaitPopUp supWaitPopUp, SupervisionPopUp supervisionPopUp, TransfertSupervisionPopUp transfertPopUp)
        {
            _supWaitPopUp = supWaitPopUp;
            _supervisionPopUp = supervisionPopUp;
            // The wait-queue popup is given the same Bookmark instance as this panel.
            _supWaitPopUp.Bookmark = Bookmark;

            _buttonRedial.HorizontalAlignment = HorizontalAlignment.Left;
            _buttonRedial.Margin = new Thickness(20, 0, 0, 10);
            _buttonRedial.Click += (sender, e) =>
            {
                // If GetLastOutgoing is unset or returns a blank number, the click does nothing.
                string number = GetLastOutgoing?.Invoke();
                if (!string.IsNullOrWhiteSpace(number))
                {
                    ManagePanel.CallPanel.ActiveCall.StartCall(number);
                }
            };

            GridContent = new GridEdit(_buttonRedial, _buttons, Bookmark.GridContent);
        }

        public ManagePanel Manage { get; set; }

        /// <summary>Les favoris.</summary>
        public Bookmark Bookmark { get; } = new Bookmark();

        /// <summary>Le dernier numéro appelé (l'historique des appels).</summary>
        public Func<string> GetLastOutgoing { get; set; }

        public Grid GridContent { get; }

        /// <summary>
        /// Les boutons de supervision de l'utilisateur : le programme s'abonne aux événements de leurs lignes et demande leurs appels.
        /// </summary>
        public async void RefreshButtons()
        {
            try
            {
                // Buttons without parameters are dropped because no line id can be formed from
                // them; the rest are ordered by orderTag.
                _entries = Tools.Inst.GetSupervisions(Tools.Inst.GetUiStorage()).Where(button => !string.IsNullOrWhiteSpace(button.GetParams()))
                    .OrderBy(button => button.orderTag).Select(button => new ButtonEntry(button, _supWaitPopUp, _supervisionPopUp)).ToList();
                _buttons.Children.Clear();
                _entries.ForEach(entry => _buttons.Children.Add(entry.GridContent));
                MqttJalnorel mqtt = Tools.Inst.WindowsApi.Mqtt;
                // Distinct keeps one subscription and one request per line, even when several
                // buttons supervise it.
                foreach (string lineId in _entries.Select(entry => ButtonEntry.GetExternalLineId(entry.Button)).Distinct())
                {
                    Message.Debug("(DialPanel::RefreshButtons) Subscribing buttons topic [" + mqtt.EventTopic(lineId) + "]");
                    // Each line's subscription, with at-least-once delivery, is awaited before its
                    // calls are requested.
                    await mqtt.MqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(mqtt.EventTopic(lineId)).WithAtLeastOnceQoS().Build());
                    await mqtt.RcGetCallInfoAsync(lineId);
                }
            }
            catch (Exception e)
            {
                // Because the method is async void, exceptions are caught here; a failure stops
                // the loop for the remaining lines and is only logged.
                Message.Error("(DialPanel::RefreshButtons)", e);
            }
        }

        /// <summary>Les appels d'une ligne supervisée : ses boutons en prennent l'état.</summary>
        public void UpdateSupervision(CallInfo[] calls, string lineId)
        {
            // Matching uses the same line id as the subscription, so an event for a line updates
            // every button on that line and no other.
            _entries.Where(entry => ButtonEntry.GetExternalLineId(entry.Button) == lineId).ToList().ForEach(entry => entry.Update(calls));
        }

        public void Resize()
        {
            // Only the supervision buttons are resized here.
            _entries.ForEach(entry => entry.Resize());
        }
    }
}
