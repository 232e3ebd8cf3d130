/*
 * Shows the current calls as a list of entries, one per call id, each with a row of buttons to
 * answer, hold or retrieve, mute, transfer, divert or close that call. Most actions take one of
 * two paths. When MainWindow.ActiveCTI is true they go through ManagePanel.Amsip and its
 * SipCallCollection; otherwise they go to Tools.Inst.WindowsApi on the selected line id.
 * ManageList does the central work: it drops stale entries, builds missing ones with a button set
 * chosen by call state and call count, then empties and refills the in-app stack and the in-call
 * notification's stack on the UI dispatcher. The notification is static, so every instance shares
 * it; ShowNotification creates it once and ManageList sets it back to null when no calls remain. A
 * nested ComposeButton toggles between "new call" and "Annuler", holding or releasing the first
 * SIP call, and ManageList uses its state to switch the dial panel between call and DTMF buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using Softphone.Sources.Calls;
using softphone.CustomCommand;
using Softphone.Sources.UI;
using Softphone.Sources.UI.Elements;
using softphone.Sources;

using jalnorel;
using CallInfo = jalnorel.WindowsApi.CallInfo;
using SipCall = Softphone.Sources.Calls.SipCall;

namespace softphone
{
    public partial class ActiveCall
    {
        /// <summary>
        /// Root grid of this view, placed in row 2 of its parent. It starts collapsed, so the owner
        /// has to make it visible.
        /// </summary>
        private System.Windows.Controls.Grid _gridContent;
        /// <summary>
        /// Popup that OnClickDivert shows; this class only calls Show on it.
        /// </summary>
        private PopUpGeneric divertPopUp;
        /// <summary>
        /// Transfer handler supplied by the owner. GenGpBtnImg uses it only for the transfer button
        /// of an ACTIVE call in non-CTI mode; the CTI transfer buttons use OnClickTransfer instead.
        /// </summary>
        private Softphone.Sources.UI.Elements.delegate_on_click on_click_transfer;
        private Softphone.Sources.Calls.ManagePanel manage;
        private CallPanel _callPanel;
        /// <summary>
        /// Created lazily by ManageList the first time exactly one SIP call is in state 2. After
        /// that it is kept and re-added on each rebuild, so its activated state survives redraws.
        /// </summary>
        private ComposeButton compose;
        /// <summary>
        /// Receives the ContactApp border of every entry. ManageList clears and refills it on each
        /// call.
        /// </summary>
        private System.Windows.Controls.StackPanel stack;
        private System.Windows.Controls.ScrollViewer scroll;
        /// <summary>
        /// DTMF mode flag. ManageList sets it from the SIP call count and the compose button state,
        /// together with the visibility of the dial panel's call and DTMF buttons.
        /// </summary>
        private bool _modeDTMF;
        /// <summary>
        /// Static, so it is shared by every ActiveCall instance. Null means no in-call notification
        /// is shown, and ShowNotification uses that to decide whether to create one.
        /// </summary>
        private static CustomCommandNotificationInCall _notification;
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(ActiveCall)));
        /// <summary>
        /// Container passed to SipCall.StartTimer in ManageList.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Call id to the pair of views (app panel and notification) for that call. ManageList
        /// replaces it with a copy sorted by number, so enumeration order, and therefore
        /// GetFirstCallId and GetLastCallId, follow the phone number order.
        /// </summary>
        private Dictionary<ulong, Contacts> _activeCallList = new Dictionary<ulong, Contacts>();

        public System.Windows.Controls.Grid GridContent
        {
            get
            {
                return _gridContent;
            }

            set
            {
                _gridContent = value;
            }
        }

        public static CustomCommandNotificationInCall Notification
        {
            get
            {
                return _notification;
            }

            set
            {
                _notification = value;
            }
        }

        public CallPanel CallPanel
        {
            get
            {
                return _callPanel;
            }

            set
            {
                _callPanel = value;
            }
        }

        public ManagePanel Manage
        {
            get
            {
                return manage;
            }

            set
            {
                manage = value;
            }
        }

        public bool ModeDtmf
        {
            get
            {
                return _modeDTMF;
            }

            set
            {
                _modeDTMF = value;
            }
        }

        /// <summary>
        /// Stores the divert popup and the transfer handler, then builds the UI. The call
        /// dictionary is still empty here, so the Resize inside CreateInterface has no entries to
        /// act on yet.
        /// </summary>
        public ActiveCall(PopUpGeneric divert_popup, Softphone.Sources.UI.Elements.delegate_on_click _on_click_transfer)
        {
            this.on_click_transfer = _on_click_transfer;
            this.divertPopUp = divert_popup;
            this.components = new System.ComponentModel.Container();
            CreateInterface();
        }

        private void CreateInterface()
        {
            this.GridContent = new System.Windows.Controls.Grid();
            this.GridContent.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Controls.Grid.SetRow(this.GridContent, 2);

            // The stack is wrapped in a scroll viewer with automatic vertical scrollbar, so a long
            // list of call entries scrolls instead of overflowing the grid.
            this.scroll = new System.Windows.Controls.ScrollViewer();
            System.Windows.Controls.ScrollViewer.SetVerticalScrollBarVisibility(this.scroll, System.Windows.Controls.ScrollBarVisibility.Auto);
            this.scroll.Margin = new System.Windows.Thickness(10.0);
            this.GridContent.Children.Add(this.scroll);
            this.stack = new System.Windows.Controls.StackPanel();
            this.scroll.Content = this.stack;

            Resize();
        }

        /// <summary>
        /// Returns the key of the first entry in dictionary order, which after ManageList is the
        /// call with the lowest number. Returns 0 when there are no entries, so 0 serves as "no
        /// call".
        /// </summary>
        public ulong GetFirstCallId()
        {
            if (this._activeCallList.Count() > 0)
                return this._activeCallList.First().Key;
            else
                return 0;
        }

        /// <summary>
        /// Needs at least two entries; with exactly one call it returns 0. A lone call is therefore
        /// reported as first but never also as last. Example: entries {7} gives GetFirstCallId 7
        /// and GetLastCallId 0; entries {7, 9} sorted that way gives 7 and 9.
        /// </summary>
        public ulong GetLastCallId()
        {
            if (this._activeCallList.Count > 1)
                return this._activeCallList.Last().Key;
            else
                return 0;
        }

        /// <summary>
        /// Returns the number of the first entry whose number differs from the argument, which in a
        /// two-call situation is the other party. If every entry has that number, or there are no
        /// entries, First throws InvalidOperationException.
        /// </summary>
        public string GetNumber(string number)
        {
            return this._activeCallList.Where(p => p.Value.ContactApp.Number != number).First().Value.ContactApp.Number;
        }

        public int Count()
        {
            return this._activeCallList.Count;
        }

        /// <summary>
        /// The tag is the remote caller number string set by the answer buttons. In CTI mode it
        /// locates the matching SipCall and hands it to AnswerCall; SingleOrDefault throws if two
        /// SIP calls share that number. In non-CTI mode the condition always passes and the
        /// selected line is answered whatever the tag is.
        /// </summary>
        private void OnClickAnswer(object tag)
        {
            Message.Debug("(ActiveCall::on_click_answer) rcAnswer for lineId [" + Tools.Inst.LineInfo.full_line_id_select + "]");
            SipCall call = ManagePanel.Amsip.SipCallCollection.SingleOrDefault(s => s.RemoteCallerNumber == (string)tag);
            if (call != null || !MainWindow.ActiveCTI)
            {
                if (MainWindow.ActiveCTI == true){
                    ManagePanel.CallPanel.ActiveCall.AnswerCall(call);
                }
                else
                {
                    Message.Debug("(ActiveCall::OnClickAnswer) Accept Line");
                    Tools.Inst.WindowsApi.RcAnswer(Tools.Inst.LineInfo.line_id_select);
                }
            }
        }

        /// <summary>
        /// The tag can be a call id or a remote number; in CTI mode the first SipCall matching
        /// either one is the target. AmsipSessionHold is used as a toggle here, as ComposeButton
        /// also calls it both to hold and to release. If the target is currently held (permute),
        /// every other active call that is not held is also toggled. Example: A active and B held,
        /// click on B: B is released and A is held. In non-CTI mode the tag is cast to ulong, so it
        /// must be a call id there.
        /// </summary>
        public void OnClickHoldRetrieve(object tag)
        {
            Message.Debug("(ActiveCall::OnClickHoldRetrieve) rcHold for lineId [" + Tools.Inst.LineInfo.line_id_select + "]");
            this._callPanel.DialCall.ClearTextBoxDial();
            if (MainWindow.ActiveCTI)
            {

                SipCall target = ManagePanel.Amsip.SipCallCollection.FirstOrDefault(s => Equals(s.CallId, tag) || Equals(s.RemoteCallerNumber, tag));
                bool permute = target != null && target.audio_isonhold == 1;
                foreach (SipCall sipCall in ManagePanel.Amsip.SipCallCollection)
                {
                    if (sipCall == target || (permute && sipCall.audio_isonhold == 0 && sipCall.state == CallState.Active))
                        ManagePanel.Amsip.AmsipSessionHold(sipCall);
                }

                // After the hold states change, the panel and its call list are rebuilt, so each
                // entry gets the button set that matches its new hold state.
                this._callPanel.Refresh(ManagePanel.MenuLeft.GetTabSelected());
                this._callPanel.ManageListCall(MainWindow.ActiveCallList);

            }
            else
                Tools.Inst.WindowsApi.RcHold(Tools.Inst.LineInfo.line_id_select, (ulong)tag);
        }

        /// <summary>
        /// Ignores its tag. It needs at least two SIP calls and transfers between the first and
        /// last calls of the collection by their remote numbers; with one call or none it does
        /// nothing.
        /// </summary>
        public void OnClickTransfer(object tag)
        {
            if (ManagePanel.Amsip.SipCallCollection.Count > 1)
            {
                ManagePanel.Amsip.AmsipSessionTransfer(ManagePanel.Amsip.SipCallCollection.First().RemoteCallerNumber, ManagePanel.Amsip.SipCallCollection.Last().RemoteCallerNumber);
            }

        }

        /// <summary>
        /// Returns at once if a call with this number already exists. count_double_call is the
        /// user's limit on simultaneous calls, compared with MainWindow.CallSip. Example: limit 2
        /// with one call open allows the dial; with two open nothing happens. Blank numbers are
        /// ignored as well.
        /// </summary>
        public void StartCall(string num)
        {
            if (ManagePanel.Amsip.AlreadyInCall(num))
                return;
            double count = Tools.Inst.GetDoubleDB(Tools.table.user_param, "count_double_call");
            if (!string.IsNullOrWhiteSpace(num) && MainWindow.CallSip < count)
            {
                if (MainWindow.ActiveCTI)
                {
                    if (ManagePanel.Amsip.SipCallCollection.Count > 0)
                    {
                        // Every call that is not already held is put on hold before the new
                        // session starts, so only the new call is live.
                        foreach (SipCall sipcall in ManagePanel.Amsip.SipCallCollection)
                        {
                            if (sipcall.audio_isonhold == 0)
                                this.OnClickHoldRetrieve(sipcall.CallId);
                        }
                    }
                    Message.Debug("(ActiveCall::StartCall) Call CTI " + Tools.Inst.FormatNumberToE164(num));
                    // In CTI mode the number is converted to E.164 before dialling. The non-CTI
                    // branch below passes the raw number to RcDial, and only while WindowsApi
                    // reports a connection.
                    ManagePanel.Amsip.AmsipSessionStart(Tools.Inst.FormatNumberToE164(num));
                }
                else
                {
                    if (MainWindow.CallSip < count)
                    {
                        if (Tools.Inst.WindowsApi.IsConnected())
                        {
                            Message.Debug("( DialPanel::StartCall) Mylineid [" + Tools.Inst.LineInfo.full_line_id_select + "] dest phonenumber [" + num + "]");
                            Tools.Inst.WindowsApi.RcDial(Tools.Inst.LineInfo.line_id_select, num);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same count_double_call limit as StartCall. In CTI mode the call must not be
        /// null, since its isIncomingCall flag is read, and it is answered only if that flag is
        /// set. In non-CTI mode the call argument is ignored and the selected line is answered.
        /// </summary>
        public void AnswerCall(SipCall call)
        {
            double count = Tools.Inst.GetDoubleDB(Tools.table.user_param, "count_double_call");
            if (MainWindow.CallSip < count )
            {
                
                if (MainWindow.ActiveCTI)
                {
                    if (ManagePanel.Amsip.SipCallCollection.Count > 0)
                    {
                        foreach (SipCall sipcall in ManagePanel.Amsip.SipCallCollection)
                        {
                            // Only calls that have a non-blank AttenteDuration text and are not
                            // already held are put on hold before answering.
                            if (!string.IsNullOrWhiteSpace(sipcall.AttenteDuration) && sipcall.audio_isonhold == 0)
                                this.OnClickHoldRetrieve(sipcall.CallId);
                        }
                    }
                    if (call.isIncomingCall)
                        ManagePanel.Amsip.AmsipSessionAnswer(call);


                }
                else
                {
                    if (MainWindow.CallSip < count)
                    {
                        if (Tools.Inst.WindowsApi.IsConnected())
                        {
                            Message.Debug("( DialPanel::AnswerCall) Mylineid [" + Tools.Inst.LineInfo.full_line_id_select + "]");
                            Tools.Inst.WindowsApi.RcAnswer(Tools.Inst.LineInfo.line_id_select);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tag must be the CallInfo bound to a mute button. For every SIP call with that remote
        /// number it toggles mute, then reads audio_ismuted to set both mute buttons to match. The
        /// dictionary indexer throws KeyNotFoundException if the call id has no entry.
        /// </summary>
        public void OnClickMute(object tag)
        {
            var info = (jalnorel.WindowsApi.CallInfo)tag;
            foreach (SipCall sipCall in ManagePanel.Amsip.SipCallCollection)
            {
                if(sipCall.RemoteCallerNumber == info.otherInfoNumber)
                {
                    ManagePanel.Amsip.AmsipSessionMute(sipCall);
                    // The app panel and the notification each have their own button group, so both
                    // mute buttons have to be updated. An entry whose button set has no mute
                    // button gets a null result and is skipped.
                    ButtonImage mute = this._activeCallList[info.callId].ContactNotif.GroupButtonImage.FindButton("mute");
                    ButtonImage mute2 = this._activeCallList[info.callId].ContactApp.GroupButtonImage.FindButton("mute");
                    if (mute != null)
                    {
                        if (sipCall.audio_ismuted == 1) {
                            mute.ActivateProgrammatically();
                            mute.Selected = true;
                        }
                        else
                        {
                            mute.DeactivateProgrammatically();
                            mute.Selected = false;
                        }
                    }
                    if (mute2 != null)
                    {
                        if (sipCall.audio_ismuted == 1)
                        {
                            mute2.ActivateProgrammatically();
                            mute2.Selected = true;
                        }
                        else { 
                            mute2.DeactivateProgrammatically();
                            mute2.Selected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tag, a call id, is only logged; the popup handles the rest of the divert. Any
        /// exception from Show is logged and not rethrown.
        /// </summary>
        private void OnClickDivert(object tag)
        {
            try
            {
                this.Message.Debug("(ActiveCall::on_click_hold) rcDivert for lineId [" + Tools.Inst.LineInfo.full_line_id_select + "] with call_id [" + tag + "]");
                divertPopUp.Show();
            }
            catch (Exception ex)
            {
                Message.Error("(ActiveCall::OnClickDivert)", ex);
            }
        }

        /// <summary>
        /// True when no call entries exist.
        /// </summary>
        public bool IsEmptyDouble()
        {
            if (this._activeCallList.Count > 0)
                return false;
            return true;
        }

        /// <summary>
        /// True as soon as any entry's app view is in RINGING state.
        /// </summary>
        public bool IsRinging()
        {
            foreach (KeyValuePair<ulong, Contacts> callNotif in this._activeCallList)
            {
                if (callNotif.Value.ContactApp.State == CallInfo.State.RINGING)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Resizes both views of every entry. It is called after each ManageList rebuild and once
        /// at construction.
        /// </summary>
        public void Resize()
        {
            foreach (KeyValuePair<ulong, Contacts> callNotif in this._activeCallList)
            {
                callNotif.Value.ContactApp.Resize();
                callNotif.Value.ContactNotif.Resize();
            }
        }

        /// <summary>
        /// Works in three phases: drop outdated entries, create entries for new calls, then redraw
        /// both stacks in number order. An entry is outdated if its call id is missing from the
        /// incoming list or its state differs. Example: entry 5 was RINGING and the list now
        /// reports 5 as ACTIVE, so 5 is removed here and rebuilt below with ACTIVE buttons.
        /// </summary>
        public void ManageList(List<CallInfo> lst_active_call)
        {
            List<ulong> lstcallid = new List<ulong>();
            foreach (KeyValuePair<ulong, Contacts> active_call in this._activeCallList)
            {
                if (!lst_active_call.Exists(item => item.callId == active_call.Key) ||
                    active_call.Value.ContactApp.State != lst_active_call.Find(item => item.callId == active_call.Key).state)
                    lstcallid.Add(active_call.Key);
            }
            // Removals are collected first and applied afterwards because a Dictionary cannot be
            // changed while it is being enumerated.
            lstcallid.ForEach(key => this._activeCallList.Remove(key));

            for (int i = 0; i < lst_active_call.Count; i++)
            {
                CallInfo active_call = lst_active_call[i];
                // The directory lookup result is indexed with "identifier" and "mail" in both
                // creation paths below, so it must contain both keys.
                Dictionary<string, string> dict = Tools.SearchInDirectory(active_call.otherInfoNumber);
                if (!this._activeCallList.ContainsKey(active_call.callId))
                {
                    try
                    {
                        // This CTI path creates an entry only when a SIP call matches the call's
                        // number and ActiveCTI is true. In non-CTI mode entries are created only
                        // by the else-if below, which runs when the SIP collection is empty.
                        if (ManagePanel.Amsip.SipCallCollection.Count > 0)
                        {
                            SipCall sip = ManagePanel.Amsip.SipCallCollection.SingleOrDefault(s => s.RemoteCallerNumber == active_call.otherInfoNumber);
                            if (sip !=  null )
                            {
                                // When the zoho_activate registry flag is set, SendCallNotify is
                                // called once for each newly created entry, with both the SIP call
                                // and the call info.
                                if (Tools.Inst.GetBoolRegistry("zoho_activate") == true)
                                {
                                    Zoho.Inst.SendCallNotify(sip,active_call);
                                }
                                // Label rule: a held call shows the localized title_hold text, a
                                // call with a non-zero duration shows its formatted duration, and
                                // anything else shows an empty label.
                                string str_time = "";
                                if (active_call.state == CallInfo.State.HOLDING || Convert.ToBoolean(sip.audio_isonhold) == true)
                                    str_time = Tools.Inst.GetStringDB(Tools.table.language, "title_hold");
                                else if (active_call.duration != 0)
                                    str_time = Tools.Inst.GetTimeFormat(active_call.duration);
                                if (MainWindow.ActiveCTI)
                                {
                                    // A ringing call gets answer and close buttons. The answer tag
                                    // is the number string that OnClickAnswer expects, while the
                                    // close tag here is the SipCall itself.
                                    if (active_call.state == CallInfo.State.RINGING)
                                    {
                                        this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                      {
                        new ButtonImage("answer", new delegate_on_click(this.OnClickAnswer), sip.RemoteCallerNumber, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), sip, 30)
                      }, null, 7), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                      {
                        new ButtonImage("answer", new delegate_on_click(this.OnClickAnswer), sip.RemoteCallerNumber, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), sip, 30)
                      }, null, 7), str_time));
                                    }
                                    else if (MainWindow.ActiveCallList.Count >= 1 && MainWindow.ActiveCallList.First().state == CallInfo.State.ACTIVE)
                                    {
                                        // Reached when the first call of MainWindow.ActiveCallList
                                        // is ACTIVE. With exactly one call, a held SIP call gets
                                        // retrieve and close, otherwise hold, mute and close. With
                                        // several calls, a held call gets permute and transfer
                                        // keyed by number, and an unheld one gets mute and close.
                                        if (MainWindow.ActiveCallList.Count == 1)
                                        {
                                            if (Convert.ToBoolean(sip.audio_isonhold) == true)
                                                this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("retrieve", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("retrieve", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7), str_time));
                                            else
                                                this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("hold", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("hold", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7), str_time));
                                        }
                                        else if (Convert.ToBoolean(sip.audio_isonhold) == true)
                                            this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                      {
                        new ButtonImage("permute", new delegate_on_click(this.OnClickHoldRetrieve), active_call.otherInfoNumber, 30),
                        new ButtonImage("transfer", new delegate_on_click(this.OnClickTransfer), active_call.otherInfoNumber, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                      }, null, 7), str_time),
                        new ContactNotif(dict["identifier"], active_call.otherInfoNumber,
                        dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("permute", new delegate_on_click(this.OnClickHoldRetrieve), active_call.otherInfoNumber, 30),
                          new ButtonImage("transfer", new delegate_on_click(this.OnClickTransfer), active_call.otherInfoNumber, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7), str_time));
                                        else
                                            this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"],
                                                active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                      {
                        new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                      }, null, 7), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImage(new List<ButtonImage>()
                      {
                        new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                      }, null, 7), str_time));
                                    }
                                    else
                                        this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImageOne(new List<ButtonImage>()
                    {
                      new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                    }, null, 0), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], new GroupButtonImageOne(new List<ButtonImage>()
                    {
                      new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                    }, null, 0), str_time));
                                    // Every branch above has stored an entry, so this lookup
                                    // succeeds. The SipCall receives both views' Minutes and the
                                    // call state is copied to both views. The notification is
                                    // shown if needed, and the SIP timer starts unless the call is
                                    // disconnected or its timer is already running.
                                    Contacts _contactCalls = this._activeCallList[active_call.callId];
                                    sip.MinutesApp = _contactCalls.ContactApp.Minutes;
                                    sip.MinutesNotif = _contactCalls.ContactNotif.Minutes;
                                    _contactCalls.ContactApp.State = _contactCalls.ContactNotif.State = active_call.state;
                                    ShowNotification();
                                    if (active_call.state != CallInfo.State.DISCONNECTED && sip.TimerClock != null && !sip.TimerClock.Enabled)
                                        sip.StartTimer(this.components);
                                    this._activeCallList[active_call.callId] = _contactCalls;
                                }
                            }
                        }
                        else if (!MainWindow.ActiveCTI && active_call.state != CallInfo.State.DISCONNECTED)
                        {
                            // In non-CTI mode a held call shows title_hold, and any other state
                            // shows its formatted duration, even when that duration is zero.
                            string str_time = active_call.state == CallInfo.State.HOLDING ? Tools.Inst.GetStringDB(Tools.table.language, "title_hold") : Tools.Inst.GetTimeFormat(active_call.duration);
                            // GenGpBtnImg is called twice so that each view gets its own button
                            // objects, since a WPF element can have only one parent.
                            this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], this.GenGpBtnImg(active_call), str_time), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], this.GenGpBtnImg(active_call), str_time));
                            this._activeCallList[active_call.callId].ContactApp.State = this._activeCallList[active_call.callId].ContactNotif.State = active_call.state;
                            ShowNotification();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while creating one entry is logged, and the loop goes on with
                        // the next call.
                        Message.Error("(ActiveCall::ManageList)", ex);
                    }
                }
                else
                {
                    // Existing entries are rebuilt only while the main active list is non-empty
                    // and the app view has exactly two buttons. The SipCall is matched here by
                    // CallId, not by number, and its AttenteDuration becomes the label.
                    Contacts _contactCalls = this._activeCallList[active_call.callId];
                    if (MainWindow.ActiveCallList.Count > 0 && _contactCalls.ContactApp.GroupButtonImage.NbButton == 2)
                    {
                        if (_contactCalls != null)
                        {
                            SipCall sip = ManagePanel.Amsip.SipCallCollection.SingleOrDefault(s => s.CallId == active_call.callId);
                            if (sip != null)
                            {
                                this._activeCallList[active_call.callId] = new Contacts(new ContactApp(dict["identifier"], active_call.otherInfoNumber, dict["mail"], this.GenGpBtnImg(active_call), sip.AttenteDuration), new ContactNotif(dict["identifier"], active_call.otherInfoNumber, dict["mail"], this.GenGpBtnImg(active_call), sip.AttenteDuration));
                                this._activeCallList[active_call.callId].ContactApp.State = this._activeCallList[active_call.callId].ContactNotif.State = active_call.state;
                            }
                        }
                    }
                }
            }
            // Invoke runs synchronously on the UI thread, so ManageList can be called from a
            // non-UI thread. Both stacks are emptied before the sorted refill below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.stack.Children.Clear();
                if (ActiveCall.Notification != null)
                    ActiveCall.Notification.DisplayPart.stack.Children.Clear();
            });
            // Rebuilding the dictionary sorted by the app view's number fixes the display order
            // and the order that GetFirstCallId and GetLastCallId see.
            this._activeCallList = this._activeCallList.OrderBy(obj => obj.Value.ContactApp.Number).ToDictionary(obj => obj.Key, obj => obj.Value);
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Each entry contributes its app border to the in-app stack and its notification
                // border to the notification's stack. Because they are separate elements, neither
                // steals the other's parent.
                foreach (KeyValuePair<ulong, Contacts> callNotif in this._activeCallList)
                {
                    this.stack.Children.Add(callNotif.Value.ContactApp.BorderBackground);
                    ActiveCall.Notification.DisplayPart.stack.Children.Add(callNotif.Value.ContactNotif.BorderBackground);
                }

                // The compose button is appended below the entries only when there is exactly one
                // SIP call and its state equals 2.
                if (ManagePanel.Amsip.SipCallCollection.Count == 1 && ManagePanel.Amsip.SipCallCollection.FirstOrDefault().state == 2)
                {
                    if (this.compose == null)
                        this.compose = new ComposeButton(this._callPanel, false);
                    this.stack.Children.Add(this.compose.GridContent);
                }
                // With two SIP calls the compose button is reset and the dial panel switches to
                // DTMF, showing the DTMF button in place of the call button.
                if (ManagePanel.Amsip.SipCallCollection.Count == 2 && this.compose != null)
                {
                    this.compose.SetInactive();
                   this. _modeDTMF = true;
                    this._callPanel.DialCall.BorderCallButton.Visibility = Visibility.Collapsed;
                    this._callPanel.DialCall.BorderDTMFButton.Visibility = Visibility.Visible;
                }
                // With one SIP call, an activated compose button means a new number is being
                // entered, so the call button is shown and DTMF mode is off; otherwise keypresses
                // are treated as DTMF.
                if (ManagePanel.Amsip.SipCallCollection.Count == 1 && this.compose != null)
                {
                    if (this.compose.isActivated)
                    {
                       this. _modeDTMF = false;
                        this._callPanel.DialCall.BorderCallButton.Visibility = Visibility.Visible;
                        this._callPanel.DialCall.BorderDTMFButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                       this. _modeDTMF = true;
                        this._callPanel.DialCall.BorderCallButton.Visibility = Visibility.Collapsed;
                        this._callPanel.DialCall.BorderDTMFButton.Visibility = Visibility.Visible;
                    }
                }
                this.Resize();
            });
            // With no calls left, the compose button returns to its idle look, every "incall"
            // toast is cleared and the shared notification is set to null, so the next call
            // creates a new one.
            if (this._activeCallList.Count == 0)
            {
                if (this.compose != null)
                    this.compose.SetInactiveButton();
                MainWindow.Notifier.ClearMessages(new ClearByTag("incall"));
                Notification = null;
                Message.Debug("(ActiveCall::ManageList) no more call");
            }
        }

        /// <summary>
        /// Affiche la notification des appels en cours, une seule fois.
        /// </summary>
        private void ShowNotification()
        {
            // Nothing happens while a notification exists. Otherwise it creates one, switches the
            // left menu to the dial tab, clears any leftover "incall" messages, and then posts the
            // new notification.
            if (Notification == null)
            {
                Notification = MainWindow.Notifier.ShowCustomCommandIncall(null);
                ManagePanel.MenuLeft.SelectTab(MenuLeft.NameElement.dial);
                MainWindow.Notifier.ClearMessages(new ClearByTag("incall"));
                MainWindow.Notifier.Notify(() => Notification);
            }
        }

        /// <summary>
        /// In CTI mode it acts only when the single SIP call is held or when several calls exist,
        /// and passes the first SipCall as the tag. In non-CTI mode the tag must be a call id,
        /// which is cast to ulong for RcRetrieve on the selected line.
        /// </summary>
        public void OnClickRetrieve(object tag)
        {
            Message.Debug("(ActiveCall::OnClickRetrieve) my_line lineid [" + Tools.Inst.LineInfo.full_line_id_select + "] callid [" + tag + "]");
            if (MainWindow.ActiveCTI)
            {                
                if ((ManagePanel.Amsip.SipCallCollection.Count==1 && ManagePanel.Amsip.SipCallCollection.First().audio_isonhold == 1) || ManagePanel.Amsip.SipCallCollection.Count > 1)
                    ManagePanel.CallPanel.ActiveCall.OnClickHoldRetrieve(ManagePanel.Amsip.SipCallCollection.First());
            }
            else
            {
                Tools.Inst.WindowsApi.RcRetrieve(Tools.Inst.LineInfo.line_id_select, (ulong)tag);
            }  
        }

        /// <summary>
        /// Picks a button set from the mode and the call state. In CTI mode: RINGING gives answer
        /// and close; ACTIVE gives hold, mute and close when fewer than two calls exist, otherwise
        /// mute and close; DIALING or ALERTING gives a single close. In non-CTI mode: RINGING adds
        /// divert, ACTIVE gives permute, close and the owner's transfer, DIALING or ALERTING gives
        /// close and divert, and HOLDING gives retrieve and close. Any other state returns null.
        /// </summary>
        private GroupButtonImage GenGpBtnImg(CallInfo active_call)
        {
            if (MainWindow.ActiveCTI)
            {
                if (active_call.state == CallInfo.State.RINGING)
                    return new GroupButtonImage(new List<ButtonImage>()
                        {
                            new ButtonImage("answer", new delegate_on_click(this.OnClickAnswer), active_call.otherInfoNumber, 30),
                            new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7);
                if (active_call.state == CallInfo.State.ACTIVE)
                {
                    if (MainWindow.ActiveCallList.Count < 2)
                        return new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("hold", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7);
                    return new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("mute", new delegate_on_click(this.OnClickMute), active_call, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                        }, null, 7);
                }
                if (active_call.state == CallInfo.State.DIALING || active_call.state == CallInfo.State.ALERTING)
                    return new GroupButtonImageOne(new List<ButtonImage>()
                    {
                      new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                    }, null, 0);
                return null;
            }
            if (active_call.state == CallInfo.State.RINGING)
                return new GroupButtonImage(new List<ButtonImage>()
                    {
                        new ButtonImage("answer", new delegate_on_click(this.OnClickAnswer), active_call.otherInfoNumber, 30),
                        new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30),
                        new ButtonImage("divert", new delegate_on_click(this.OnClickDivert), active_call.callId, 30)
                    }, null, 7);
            if (active_call.state == CallInfo.State.ACTIVE)
                return new GroupButtonImage(new List<ButtonImage>()
                        {
                          new ButtonImage("permute", new delegate_on_click(this.OnClickHoldRetrieve), active_call.callId, 30),
                          new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30),
                          new ButtonImage("transfer", this.on_click_transfer, active_call.otherInfoNumber, 30)
                        }, null, 7);
            if (active_call.state == CallInfo.State.DIALING || active_call.state == CallInfo.State.ALERTING)
                return new GroupButtonImage(new List<ButtonImage>()
                    {
                      new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30),
                        new ButtonImage("divert", new delegate_on_click(this.OnClickDivert), active_call.callId, 30)
                    }, null, 7);
            if (active_call.state == CallInfo.State.HOLDING)
                return new GroupButtonImage(new List<ButtonImage>()
                    {
                      new ButtonImage("retrieve", new delegate_on_click(this.OnClickRetrieve), active_call.callId, 30),
                      new ButtonImage("close", new delegate_on_click(this.OnClickClose), active_call, 30)
                    }, null, 7);
            return null;
        }

        /// <summary>
        /// Toggle button below a single call: its idle state offers a new call and its activated
        /// state shows "Annuler". Toggling holds or releases the first SIP call.
        /// </summary>
        private class ComposeButton
        {
            private Border border;
            private StackPanel stack;
            private bool _isActivated;
            private CallPanel callPanel;

            public Border GridContent
            {
                get
                {
                    return this.border;
                }

                set
                {
                    this.border = value;
                }
            }

            /// <summary>
            /// True while the button shows the "Annuler" state; ManageList reads it to choose
            /// between call and DTMF mode.
            /// </summary>
            public bool isActivated
            {
                get
                {
                    return this._isActivated;
                }

                set
                {
                    this._isActivated = value;
                }
            }

            /// <summary>
            /// Builds a 230 by 35 rounded border centred with a 20 top margin, containing a
            /// horizontal stack. The initial look comes from the isActivated flag.
            /// </summary>
            public ComposeButton(CallPanel callpanel, bool isActivated = false)
            {
                this.callPanel = callpanel;
                this.border = new Border()
                {
                    CornerRadius = new CornerRadius(7.0)
                };
                this.border.VerticalAlignment = VerticalAlignment.Center;
                this.border.HorizontalAlignment = HorizontalAlignment.Center;
                this.border.Margin = new Thickness(0.0, 20.0, 0.0, 0.0);
                this.border.Width = 230.0;
                this.border.Height = 35.0;
                this.border.Cursor = Cursors.Hand;
                // The toggle runs when the mouse button is released over the border, despite the
                // handler's name.
                this.border.MouseUp += new MouseButtonEventHandler(this.Border_MouseEnter);
                this.stack = new StackPanel();
                this.stack.VerticalAlignment = VerticalAlignment.Center;
                this.stack.HorizontalAlignment = HorizontalAlignment.Center;
                this.stack.Orientation = Orientation.Horizontal;
                this.border.Child = this.stack;
                if (isActivated)
                    this.SetActiveButton();
                else
                    this.SetInactiveButton();
            }

            /// <summary>
            /// Clears the flag and restores the idle look without touching any call's hold state.
            /// </summary>
            public void SetInactive()
            {
                this._isActivated = false;
                this.SetInactiveButton();
            }

            /// <summary>
            /// Flips the flag. Activating holds the first SIP call if it is not held, and
            /// deactivating releases it if it is held, then the call panel and its call list are
            /// refreshed. The collection must hold at least one SIP call, since First throws when
            /// it is empty.
            /// </summary>
            private void Border_MouseEnter(object sender, MouseEventArgs e)
            {
                this.isActivated = !this.isActivated;
                if (this.isActivated)
                {
                    this.SetActiveButton();
                    if (ManagePanel.Amsip.SipCallCollection.First().audio_isonhold == 0)
                        ManagePanel.Amsip.AmsipSessionHold(ManagePanel.Amsip.SipCallCollection.First());

                }
                else
                {
                    this.SetInactiveButton();
                    if (ManagePanel.Amsip.SipCallCollection.First().audio_isonhold == 1)
                        ManagePanel.Amsip.AmsipSessionHold(ManagePanel.Amsip.SipCallCollection.First());
                }
                this.callPanel.Refresh(ManagePanel.MenuLeft.GetTabSelected());
                this.callPanel.ManageListCall(MainWindow.ActiveCallList);
            }

            /// <summary>
            /// Activated look: black background and a white "Annuler" label, replacing whatever the
            /// stack held.
            /// </summary>
            public void SetActiveButton()
            {
                this.border.Background = UIElementEdit.ColorEdit.Black;
                this.stack.Children.Clear();
                this.stack.Children.Add(new TextBlock()
                {
                    FontSize = 13.0,
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Medium,
                    VerticalAlignment = VerticalAlignment.Center,
                    Cursor = Cursors.Hand,
                    Text = "Annuler"
                });
            }

            /// <summary>
            /// Idle look: anthracite background, the addcall icon scaled to 32 high, and the
            /// localized dial_new_call label. It also clears the dial text box each time the button
            /// returns to idle.
            /// </summary>
            public void SetInactiveButton()
            {
                this.border.Background = UIElementEdit.ColorEdit.Anthracite;
                this.stack.Children.Clear();
                this.callPanel.DialCall.ClearTextBoxDial();
                Viewbox viewbox = Tools.Inst.GetViewbox("addcall");
                viewbox.Height = 32.0;
                this.stack.Children.Add(viewbox);
                this.stack.Margin = new Thickness(10.0, 0.0, 10.0, 0.0);
                this.stack.Children.Add(new TextBlock()
                {
                    FontSize = 13.0,
                    FontWeight = FontWeights.Medium,
                    VerticalAlignment = VerticalAlignment.Center,
                    Text = Tools.Inst.GetStringDB(Tools.table.language, "dial_new_call"),
                    Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                });
            }
        }
    }
}
