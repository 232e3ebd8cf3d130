/*
 * Builds one WPF row for a call entry in a supervision list, showing a running duration counter,
 * the directory name, the national number and action buttons. A one-second timer advances the
 * counter on a pool thread and hands each new text to the UI dispatcher. Retrieve and Push run
 * line transfers on a worker thread against the line id given at construction, then hide the
 * shared wait popup. GetLineId turns a supervision button's parameter string into such a line id.
 */
using jalnorel.WebServices;
using static Softphone.Sources.Calls.ManagePanel;
using Softphone.Sources.UI.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace softphone.Sources.Supervision
{
    public class ParkEntry
    {
        private Grid _gridContent;
        private TextBlock _textTimer;
        private TextBlock _textName;
        private TextBlock _textNumber;
        private jalnorel.WindowsApi.CallInfo msg;
        private GroupButtonImage gp_btn_one;
        private string lineId;
        private SupWaitPopUp swpu;
        private System.Timers.Timer _timerCall;
        /// <summary>
        /// Seconds shown by the counter. It starts from msg.duration and the timer advances it, so
        /// msg itself is never modified.
        /// </summary>
        private long duration;
        public Grid GridContent { get { return _gridContent; } set { _gridContent = value; } }
        private readonly jalnorel.WindowMessage Message = new jalnorel.WindowMessage(log4net.LogManager.GetLogger(typeof(ParkEntry)));
        public ParkEntry(jalnorel.WindowsApi.CallInfo _msg, string _lineid, SupWaitPopUp _swpu) 
        {
            msg = _msg;
            lineId = _lineid;
            GridContent = new Grid();
            swpu = _swpu;
            GridContent.Background = UIElementEdit.ColorEdit.White;

            // Star widths 0.25, 0.75, 1 and 0.25 total 2.25. The timer therefore gets about 11% of
            // the width, the name 33%, the number 44% and the buttons 11%.
            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(0.25, GridUnitType.Star);

            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(0.75, GridUnitType.Star);

            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            GridContent.ColumnDefinitions.Add(new ColumnDefinition());
            GridContent.ColumnDefinitions.Last().Width = new GridLength(0.25, GridUnitType.Star);

            // Row 0 holds the content, and row 1 is a separator with a fixed pixel height read
            // from a stored setting.
            GridContent.RowDefinitions.Add(new RowDefinition());
            GridContent.RowDefinitions.Add(new RowDefinition());
            GridContent.RowDefinitions.Last().Height = new GridLength(Tools.Inst.GetDoubleDB("call_history_panel_call_separator_height"), GridUnitType.Pixel);

            Grid separatorrow = new Grid();
            separatorrow.Background = UIElementEdit.ColorEdit.DarkerGray;
            Grid.SetColumnSpan(separatorrow, 5);
            Grid.SetRow(separatorrow, 1);
            GridContent.Children.Add(separatorrow);


            _textTimer = new TextBlock()
            {
                Text = Tools.Inst.GetTimeFormat(msg.duration),
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = (FontFamily)Application.Current.Resources["Poppins"],
                FontWeight = FontWeights.Medium
            };
            Grid.SetColumn(_textTimer, 0);
            GridContent.Children.Add(_textTimer);

            duration = msg.duration;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler cannot
            // touch the TextBlock directly.
            _timerCall = new System.Timers.Timer(1000);
            // Removing the handler before adding it keeps it subscribed only once. On a new timer
            // the removal does nothing.
            _timerCall.Elapsed -= TimerCall_Elapsed;
            _timerCall.Elapsed += TimerCall_Elapsed;
            _timerCall.Start();

            // Overwrites otherInfoName with the directory's identifier for this number.
            // Dictionary's indexer throws if the identifier key is absent.
            Dictionary<string, string> iddata = Tools.SearchInDirectory(msg.otherInfoNumber);
            msg.otherInfoName = iddata["identifier"];
            // The name is shown only if it is non-blank and its E.164 form differs from the
            // number's. For example, a name that is just the number again falls back to the fixed
            // unknown label.
            _textName = new TextBlock()
            {
                Text = (!string.IsNullOrWhiteSpace(msg.otherInfoName) && Tools.Inst.FormatNumberToE164(msg.otherInfoName) != Tools.Inst.FormatNumberToE164(msg.otherInfoNumber)) ? msg.otherInfoName : "Inconnu",
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontFamily = (FontFamily)Application.Current.Resources["Poppins"],
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_textName, 1);
            GridContent.Children.Add(_textName);

            _textNumber = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontFamily = (FontFamily)Application.Current.Resources["Poppins"],
                Text = Tools.Inst.FormatNumberToNational(msg.otherInfoNumber),
            };
            Grid.SetColumn(_textNumber, 2);
            GridContent.Children.Add(_textNumber);


            // Both buttons carry msg as their tag, which Retrieve and Push cast back to CallInfo.
            ButtonImage bi = new ButtonImage("play", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_get"), Retrieve, msg, 30);
            ButtonImage bt = new ButtonImage("transfer", Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_transfert"), Push, msg, 30);

            // The choice is made once at construction. With no SIP call only retrieve is offered,
            // since Push transfers Amsip.CurrentSipCall; the buttons do not change if calls start
            // later.
            if (Amsip.SipCallCollection.Count == 0)
                gp_btn_one = new GroupButtonImageOne(new List<ButtonImage>() { bi }, null, 0);
            else
                gp_btn_one = new GroupButtonImage(new List<ButtonImage>() { bi, bt }, null, 7);


            gp_btn_one.StackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(gp_btn_one.StackPanel, 3);
            GridContent.Children.Add(gp_btn_one.StackPanel);

            Resize();
        }

        /// <summary>
        /// Async void click callback. On a worker thread it transfers the tagged call from the
        /// supervised line to the Mqtt client's line, sets accept_auto to false in the registry,
        /// and requests fresh call info for the supervised line. Awaiting Task.Run rethrows worker
        /// exceptions into the catch, so a failure is logged and the popup stays open.
        /// </summary>
        public async void Retrieve(object tag)
        {
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    jalnorel.WindowsApi.CallInfo cinfo = (jalnorel.WindowsApi.CallInfo)tag;

                    Tools.Inst.WindowsApi.RcSSTransfer(lineId, cinfo.callId, Tools.Inst.WindowsApi.Mqtt.LineId);
                    Tools.Inst.SetRegistry("accept_auto", false);

                    Tools.Inst.WindowsApi.Mqtt.RcGetCallInfoAsync(lineId);
                });

                // This runs after the awaited work on the calling context, so when a button click
                // started it, the popup is hidden from the UI thread.
                swpu.Hide();
            }
            catch (Exception ex)
            {
               Message.Error("(ParkEntry:Retrieve)", ex);
            }
        }

        /// <summary>
        /// The tag is cast before the try, so a tag of the wrong type throws outside the logging
        /// handler. The worker first transfers the current SIP call from the Mqtt line to the
        /// supervised line. It then transfers that call on the supervised line to the tagged call's
        /// id, and the second step depends on the first having moved the call.
        /// </summary>
        public async void Push(object tag)
        {
            jalnorel.WindowsApi.CallInfo park = (jalnorel.WindowsApi.CallInfo)tag;

            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    Tools.Inst.WindowsApi.RcSSTransfer(Tools.Inst.WindowsApi.Mqtt.LineId, Amsip.CurrentSipCall.CallId, lineId);

                    Tools.Inst.WindowsApi.RcTransfer(lineId, Amsip.CurrentSipCall.CallId, park.callId);
                });

                swpu.Hide();
            }
            catch (Exception ex)
            {
                Message.Error("(ParkEntry:Push)", ex);
            }
        }

        /// <summary>
        /// Strips one of four fixed flag prefixes from the parameters, e.g. "1;1;0;204" yields
        /// "204". Any other value, including a blank or null one, is returned unchanged.
        /// </summary>
        public static string GetLineId(jalnorel.WebServices.SupervisionData button)
        {
            string lineid = button.GetParams();

            if (!string.IsNullOrWhiteSpace(lineid))
            {
                if (lineid.StartsWith("1;0;0;"))
                    return lineid.Substring("1;0;0;".Length);
                else if (lineid.StartsWith("1;1;0;"))
                    return lineid.Substring("1;1;0;".Length);
                else if (lineid.StartsWith("1;1;1;"))
                    return lineid.Substring("1;1;1;".Length);
                else if (lineid.StartsWith("0;0;1;"))
                    return lineid.Substring("0;0;1;".Length);
            }

            return lineid;
        }

        /// <summary>
        /// Each tick adds one second, formats it, and writes it through a blocking
        /// Dispatcher.Invoke. Counting stops at 10000, e.g. a counter at 9999 shows one more tick
        /// and then freezes.
        /// </summary>
        private void TimerCall_Elapsed(object sender, ElapsedEventArgs e)
        {
            duration++;
            string timeFormated = Tools.Inst.GetTimeFormat(duration);

            Application.Current.Dispatcher.Invoke(() =>
            {
                this._textTimer.Text = timeFormated;
            });

            if (duration >= 10000)
            {            
                _timerCall.Stop();
            }
        }

        /// <summary>Arrête le chronomètre de l'entrée quand la liste la quitte.</summary>
        public void Dispose()
        {
            _timerCall.Dispose();
        }

        public void Resize() {
            // Each size is a stored setting times the current zoom, e.g. 40 at zoom 1.5 gives 60.
            // Both are read on every call, so calling Resize again applies a new zoom.
            GridContent.Height = Tools.Inst.GetDoubleDB("call_history_panel_call_height") * Tools.Inst.GetZoom();
            _textTimer.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
            _textNumber.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
            _textName.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
        }
    }
}
