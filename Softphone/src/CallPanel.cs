using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using jalnorel;
using Softphone.Sources.Calls;
using softphone.UIElementEdit;
using CallInfo = jalnorel.WindowsApi.CallInfo;

namespace softphone
{
    /// <summary>
    /// Le panneau d'appels, à côté du menu : le clavier (DialCall) et les appels en cours (ActiveCall).
    /// </summary>
    public class CallPanel
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(CallPanel)));
        private readonly Grid _gridMain;

        /// <summary>
        /// Expects gridMain to have at least two columns, because Resize, called at the end, writes
        /// ColumnDefinitions[1]. The panel goes in column 1 and spans rows 1 and 2.
        /// </summary>
        public CallPanel(Grid gridMain, DivertPopUp divertPopUp)
        {
            _gridMain = gridMain;
            GridContent = new Grid { Background = ColorEdit.White };
            GridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            GridContent.RowDefinitions.Add(new RowDefinition());
            DialCall = new DialCall(this);
            GridContent.Children.Add(DialCall.GridContent);
            ActiveCall = new ActiveCall(divertPopUp, OnClickTransfer) { CallPanel = this };
            GridContent.Children.Add(ActiveCall.GridContent);
            Grid.SetColumn(GridContent, 1);
            Grid.SetRow(GridContent, 1);
            Grid.SetRowSpan(GridContent, 2);
            Resize();
        }

        public ManagePanel Manage
        {
            get => ActiveCall.Manage;
            set => ActiveCall.Manage = value;
        }

        public Bookmark Bookmark { get; set; }

        public Grid GridContent { get; }

        public ActiveCall ActiveCall { get; }

        public DialCall DialCall { get; }

        public void ManageListCall(List<CallInfo> calls)
        {
            // Changed rows are forgotten before the new list is applied.
            ActiveCall.ForgetChangedSipRows();
            ActiveCall.ManageList(calls);
        }

        /// <summary>
        /// Les appels en cours ne s'affichent que s'il y en a.
        /// </summary>
        public void Refresh(MenuLeft.NameElement tab)
        {
            ActiveCall.GridContent.Visibility = ActiveCall.Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsRinging() => ActiveCall.IsRinging();

        public void Resize()
        {
            // The width scales with zoom: 300 × 1.25 gives 375.
            _gridMain.ColumnDefinitions[1].Width = new GridLength(Tools.Inst.GetDoubleDB("call_panel_width") * Tools.Inst.GetZoom());
            DialCall.Resize();
            ActiveCall.Resize();
        }

        /// <summary>
        /// Transfert CTI : l'appel du numéro donné part vers le numéro saisi au clavier.
        /// </summary>
        private void OnClickTransfer(object tag)
        {
            // The tag must be a string, since the cast throws otherwise. The first call whose
            // otherInfoNumber equals the tag is the one used.
            CallInfo call = MainWindow.ActiveCallList.FirstOrDefault(c => c.otherInfoNumber == (string)tag);
            // This is read before ClearTextBoxDial below, so clearing the box cannot change the
            // destination.
            string destination = DialCall.Number;
            if (call == null || string.IsNullOrWhiteSpace(destination))
            {
                Tools.Inst.GetPopupMessage.Show(Tools.Inst.GetStringDB(Tools.table.language, "transfer_title"), Tools.Inst.GetStringDB(Tools.table.language, "transfer_no_number"), false);
                return;
            }
            Message.Debug("(CallPanel::OnClickTransfer) call_id [" + call.callId + "] to [" + destination + "]");
            // The transfer runs on a background thread so the UI does not wait for it.
            // line_id_select is read when the thread runs, not when the button is clicked.
            new Thread(() => Tools.Inst.WindowsApi.RcSSTransfer(Tools.Inst.LineInfo.line_id_select, call.callId, Tools.Inst.FormatNumberToE164(destination))) { IsBackground = true }.Start();
            // The box is cleared right away, without waiting for the transfer result.
            DialCall.ClearTextBoxDial();
        }
    }
}
