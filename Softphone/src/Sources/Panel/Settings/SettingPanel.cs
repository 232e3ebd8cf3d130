/*
 * Builds the settings tab: a row with two toggle buttons and a registration status label, above a
 * content grid that holds either the forwarding panel or the other-settings panel. Show swaps the
 * single child of _content and flips the two buttons' colours, so one panel and one highlighted
 * button are visible at a time. Going online refreshes and shows the forwarding panel, and going
 * offline resets the status and falls back to the other settings. Registration events only rewrite
 * the status text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Softphone.Sources.Calls;
using softphone;
using softphone.UIElementEdit;

namespace Softphone.Sources.Panel.Settings
{
    /// <summary>
    /// L'onglet des réglages : les renvois d'appels (SettingPanelForward) ou les autres réglages (SettingPanelOthers), l'un à la fois,
    /// et l'état de l'enregistrement du softphone.
    /// </summary>
    public class SettingPanel
    {
        /// <summary>
        /// Called after the forwarding panel is shown, so the main window can fit it; ShowOthers
        /// does not call it.
        /// </summary>
        private readonly Action _resize;
        private readonly SettingPanelForward _forward;
        private readonly SettingPanelOthers _others;
        private readonly Grid _content = new Grid();
        private readonly ButtonEdit _buttonForward = new ButtonEdit("setting_forward_title", ColorEdit.White);
        private readonly ButtonEdit _buttonOthers = new ButtonEdit("setting_cti_title", ColorEdit.White);
        /// <summary>
        /// The left margin sets the status apart from the buttons; its font size is set only by
        /// Resize.
        /// </summary>
        private readonly TextBlock _status = new TextBlock { Foreground = ColorEdit.Anthracite, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(20, 0, 0, 0) };

        /// <param name="resize">Redimensionne la fenêtre principale, après qu'un réglage a reconstruit son panneau.</param>
        public SettingPanel(Action resize, InformationPopUp informationPopUp)
        {
            _resize = resize;
            _forward = new SettingPanelForward();
            _others = new SettingPanelOthers(informationPopUp);
            _buttonForward.Margin = _buttonOthers.Margin = new Thickness(20, 0, 0, 0);
            _buttonForward.Click += (sender, e) => ShowForward();
            _buttonOthers.Click += (sender, e) => ShowOthers();
            // The status starts as not registered until OnConnect runs.
            _status.Text = Tools.Inst.GetStringDB(Tools.table.language, "softphone_not_registered");

            StackPanel tabs = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
            tabs.Children.Add(_buttonForward);
            tabs.Children.Add(_buttonOthers);
            tabs.Children.Add(_status);
            GridContent = new GridEdit(tabs, _content);
            // The other settings are shown first; the forwarding panel appears only once OnOnline
            // runs.
            ShowOthers();
        }

        public ManagePanel Manage { get; set; }

        public Grid GridContent { get; }

        public void SetComboBoxValue()
        {
            _forward.SetComboBoxValue();
        }

        public void OnOnline()
        {
            _forward.Refresh();
            // Refresh comes before ShowForward, so the panel is up to date when it becomes visible
            // and the window resizes to it.
            ShowForward();
        }

        public void OnOffline()
        {
            // Going offline also means not registered, so the status is reset before the panel
            // switches.
            OnDisconnect();
            ShowOthers();
        }

        /// <summary>Le softphone est enregistré.</summary>
        public void OnConnect()
        {
            _status.Text = Tools.Inst.GetStringDB(Tools.table.language, "softphone_registered");
        }

        /// <summary>Le softphone n'est pas enregistré.</summary>
        public void OnDisconnect()
        {
            _status.Text = Tools.Inst.GetStringDB(Tools.table.language, "softphone_not_registered");
        }

        public void Resize()
        {
            _status.FontSize = Tools.Inst.GetDoubleDB("add_contact_popup_button_font_size") * Tools.Inst.GetZoom();
        }

        private void ShowForward()
        {
            Show(_forward.GridContent, _buttonForward, _buttonOthers);
            _forward.Focus();
            _resize();
        }

        private void ShowOthers()
        {
            Show(_others.GridContent, _buttonOthers, _buttonForward);
            _others.Focus();
        }

        private void Show(Grid panel, Button selected, Button other)
        {
            // Clearing first keeps one panel in the content grid; the selected button gets a
            // primary background with white text, and the other gets the reverse.
            _content.Children.Clear();
            _content.Children.Add(panel);
            selected.Background = ColorEdit.Primary;
            selected.Foreground = ColorEdit.White;
            other.Background = ColorEdit.White;
            other.Foreground = ColorEdit.Primary;
        }
    }
}
