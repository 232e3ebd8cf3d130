/*
 * Wraps AmsipApi for the SIP softphone. StartAmsip initialises it with the line's SIP account,
 * selects the saved sound cards, registers, and starts a background thread that pumps amsip events
 * while the API reports itself initialised. Events arrive through the delegate properties set in
 * the constructor; the call handlers start or stop the ringer, then Refresh converts the SIP calls
 * into CallInfo entries for MainWindow.RefreshCalls. The session methods act on SipCall objects
 * and log failures. StopAmsip ends every call, clears the lists and resets the flag that keeps the
 * event loop running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using jalnorel;
using jalnorel.WebServices;
using softphone;
using static jalnorel.WindowsApi;

namespace Softphone.Sources.Calls
{
    /// <summary>
    /// Le moteur SIP du softphone : il tient les appels d'amsip (AmsipApi), traite ses événements en tâche de fond,
    /// fait sonner, et tient à jour la liste des appels de la fenêtre principale.
    /// </summary>
    public class Amsip
    {
        private readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(Amsip)));
        private readonly AmsipApi _api = new AmsipApi();
        private Thread _events;
        /// <summary>
        /// SIP domain of the account, set by StartAmsip and used to build every call and transfer
        /// URI; it stays empty until then.
        /// </summary>
        private string _domain = "";

        public Amsip()
        {
            // The handlers are exposed as delegate properties. A 1xx answer only refreshes the
            // list, while a 2xx answer, received or sent, also stops the ringer.
            OnAmsipRegistrationStatusObj = OnRegistrationStatus;
            OnAmsipEventCallNewObj = OnCallNew;
            OnAmsipEventCallRemoveObj = OnCallRemove;
            OnAmsipEventCallInitial1xxAnswerReceivedObj = call => Refresh();
            OnAmsipEventCallInitial2xxAnswerReceivedObj = OnCallAnswered;
            OnAmsipEventCallInitial2xxAnswerSentObj = OnCallAnswered;
        }

        public List<SipCall> SipCallCollection { get; } = new List<SipCall>();

        public List<SipCall> SipTerminatedCallCollection { get; } = new List<SipCall>();

        /// <summary>L'appel en cours : le premier qui n'est pas en attente, sinon le premier.</summary>
        public SipCall CurrentSipCall => SipCallCollection.FirstOrDefault(c => c.audio_isonhold == 0) ?? SipCallCollection.FirstOrDefault();

        public MainWindow MainWindow { get; set; }

        public Action<string, int, string> OnAmsipRegistrationStatusObj { get; }
        public Action<SipCall> OnAmsipEventCallNewObj { get; }
        public Action<SipCall> OnAmsipEventCallRemoveObj { get; }
        public Action<SipCall> OnAmsipEventCallInitial1xxAnswerReceivedObj { get; }
        public Action<SipCall> OnAmsipEventCallInitial2xxAnswerReceivedObj { get; }
        public Action<SipCall> OnAmsipEventCallInitial2xxAnswerSentObj { get; }

        /// <summary>
        /// Démarre amsip avec le compte SIP du softphone de ma ligne, choisit les cartes son retenues, s'enregistre,
        /// puis traite les événements tant qu'amsip tourne.
        /// </summary>
        public void StartAmsip()
        {
            // First throws when the user has no TTY entry with model "CTI" for the selected line,
            // so such an account must exist.
            DataTty account = Tools.Inst.GetUserEntity().data.Tty.First(t => t.model == "CTI" && t.lineId == Tools.Inst.LineInfo.line_id_select);
            _domain = account.domain;
            // The codecs come from a comma-separated user setting, one array entry per item.
            string[] codecs = Tools.Inst.GetStringDB(Tools.table.user_param, "codecs").Split(',');
            // A fresh GUID is passed on each start. A negative return means init failed: nothing
            // registers and no event thread starts.
            int i = _api.API_am_init(this, Guid.NewGuid().ToString(), account.login, account.password, account.domain, account.proxy, "", codecs);
            if (i < 0)
            {
                Message.Error("(Amsip::StartAmsip) am_init failed : " + _api.rid_status);
                return;
            }

            // The saved cards are applied before registering; a negative saved index keeps the
            // default card.
            SelectSavedCard("sound_in", _api.API_am_select_audio_in);
            SelectSavedCard("sound_out", _api.API_am_select_audio_out);
            _api.API_am_register(this);
            // Background thread, so it does not keep the process alive. The loop runs while
            // initialized is 1, and StopAmsip sets it to 0. A negative result from process_events
            // sleeps 20 ms before the next poll; other results poll again at once.
            _events = new Thread(() =>
            {
                while (_api.initialized == 1)
                {
                    if (_api.API_process_events(this) < 0)
                    {
                        Thread.Sleep(20);
                    }
                }
            }) { IsBackground = true };
            _events.Start();
        }

        public void StopAmsip()
        {
            // Stopping does nothing when amsip is not initialised, including after a failed start.
            if (_api.initialized == 0)
            {
                return;
            }
            // Each call ends with SIP status 486 (Busy Here); the loop runs over a copy of the
            // list.
            SipCallCollection.ToList().ForEach(call => _api.API_am_session_stop(this, call, 486));
            _api.API_am_quit();
            // Resetting this flag ends the event loop started in StartAmsip.
            _api.initialized = 0;
            IncomingCallRinger.StopRinging_file();
            SipCallCollection.Clear();
            SipTerminatedCallCollection.Clear();
            Message.Info("(Amsip::StopAmsip) amsip stopped");
        }

        public bool AlreadyInCall(string number)
        {
            // Both sides are formatted to E.164 before comparing, so a national and an
            // international form of the same number match.
            string e164 = Tools.Inst.FormatNumberToE164(number);
            return SipCallCollection.Any(call => Tools.Inst.FormatNumberToE164(call.RemoteCallerNumber) == e164);
        }

        public int AmsipSessionStart(string e164)
        {
            // The target is a SIP URI on the account's domain, as <sip:NUMBER@DOMAIN>. A negative
            // code stops the ringer, is logged and is returned to the caller.
            int i = _api.API_am_session_start(this, "<sip:" + e164 + "@" + _domain + ">", 0);
            if (i < 0)
            {
                IncomingCallRinger.StopRinging_file();
                Message.Error("(Amsip::AmsipSessionStart) the call to " + e164 + " failed : " + i);
            }
            return i;
        }

        public void AmsipSessionAnswer(SipCall call)
        {
            // The ringer stops and the list refreshes only when amsip accepts the answer.
            if (_api.API_am_session_answer(this, call) >= 0)
            {
                IncomingCallRinger.StopRinging_file();
                Refresh();
            }
        }

        /// <summary>Met l'appel en attente, ou le reprend.</summary>
        public void AmsipSessionHold(SipCall call)
        {
            // The same call switches hold either way; the list refreshes only on success.
            if (_api.API_am_session_hold(this, call) >= 0)
            {
                Refresh();
            }
        }

        /// <summary>Coupe le micro de l'appel, ou le rétablit.</summary>
        public void AmsipSessionMute(SipCall call)
        {
            _api.API_am_session_mute(this, call);
        }

        /// <summary>Transfère l'appel du premier numéro vers le second, puis quitte l'appel du second.</summary>
        public void AmsipSessionTransfer(string number, string destination)
        {
            // Both calls are matched by exact RemoteCallerNumber, without E.164 formatting. The
            // first call is referred to the destination's URI, and only after that succeeds is the
            // call with the destination hung up.
            SipCall call = SipCallCollection.FirstOrDefault(c => c.RemoteCallerNumber == number);
            SipCall target = SipCallCollection.FirstOrDefault(c => c.RemoteCallerNumber == destination);
            if (call == null || target == null || _api.API_am_session_refer(call.did, "<sip:" + destination + "@" + _domain + ">") < 0)
            {
                Message.Error("(Amsip::AmsipSessionTransfer) transfer of " + number + " to " + destination + " failed");
                return;
            }
            AmsipSessionStop(target);
        }

        public void AmsipSessionStop(SipCall call)
        {
            // The hang-up always sends 486 as the reason code.
            _api.API_am_session_stop(this, call, 486);
        }

        public void AmsipSessionDtmf(SipCall call, char dtmf)
        {
            _api.API_am_session_send_rtp_dtmf(this, call, dtmf);
        }

        public List<string> GetListSoundIn() => _api.API_get_sound_in();

        public List<string> GetListSoundOut() => _api.API_get_sound_out();

        /// <summary>Le nom d'une carte son d'entrée ; -1 : celle par défaut.</summary>
        public string GetSoundIn(int index) => _api.API_get_sound_in(index);

        /// <summary>Le nom d'une carte son de sortie ; -1 : celle par défaut.</summary>
        public string GetSoundOut(int index) => _api.API_get_sound_out(index);

        /// <summary>Choisit la carte son d'entrée et la retient (registre sound_in).</summary>
        public void SaveAudioIn(int index)
        {
            // Ignored for a negative index or when amsip is not running. Otherwise the card is
            // selected and its index saved for the next StartAmsip.
            if (index >= 0 && _api.initialized == 1)
            {
                _api.API_am_select_audio_in(index);
                Tools.Inst.SetRegistry("sound_in", index);
            }
        }

        /// <summary>Choisit la carte son de sortie et la retient (registre sound_out).</summary>
        public void SaveAudioOut(int index)
        {
            if (index >= 0 && _api.initialized == 1)
            {
                _api.API_am_select_audio_out(index);
                Tools.Inst.SetRegistry("sound_out", index);
            }
        }

        private static void SelectSavedCard(string key, Action<int> select)
        {
            // The registry stores the index as a number read back as a double, then cast to int.
            double index = Tools.Inst.GetDoubleRegistry(key);
            if (index >= 0)
            {
                select((int)index);
            }
        }

        private void OnRegistrationStatus(string ident, int code, string status)
        {
            Message.Info("(Amsip::OnRegistrationStatus) " + ident + " : " + code + " " + status);
            // Code 200 means registered and marks the connection up. A status starting with
            // "Failed" marks it down, and any other code is only logged.
            if (code == 200)
            {
                MainWindow?.Manage?.OnConnect();
            }
            else if (status.StartsWith("Failed"))
            {
                MainWindow?.Manage?.OnDisconnect();
            }
        }

        private void OnCallNew(SipCall call)
        {
            // Only incoming calls start the ringer; outgoing calls just refresh the list.
            if (call.isIncomingCall)
            {
                IncomingCallRinger.StartRinging_file();
            }
            Refresh();
        }

        private void OnCallAnswered(SipCall call)
        {
            IncomingCallRinger.StopRinging_file();
            Refresh();
        }

        private void OnCallRemove(SipCall call)
        {
            call.TimerClock.Stop();
            // The ringer stops only when no remaining call is in a state ordered before Active.
            if (!SipCallCollection.Any(c => c.state < CallState.Active))
            {
                IncomingCallRinger.StopRinging_file();
            }
            Refresh();
        }

        /// <summary>
        /// La liste des appels de la fenêtre principale suit les appels SIP ; un appel en attente reste ACTIVE
        /// (ActiveCall lit l'attente sur le SipCall, audio_isonhold).
        /// </summary>
        private void Refresh()
        {
            // CallSip is updated with the number of SIP calls before the list is pushed to the
            // window.
            MainWindow.CallSip = SipCallCollection.Count;
            MainWindow?.RefreshCalls(SipCallCollection.Select(ToCallInfo).ToList());
        }

        /// <summary>
        /// Active maps to ACTIVE; otherwise an incoming call is RINGING and an outgoing one
        /// ALERTING. myInfoIscaller is true for outgoing calls, and OpenSheet reads it to pick the
        /// direction.
        /// </summary>
        private static CallInfo ToCallInfo(SipCall call) => new CallInfo
        {
            callId = call.CallId,
            state = call.state == CallState.Active ? CallInfo.State.ACTIVE : call.isIncomingCall ? CallInfo.State.RINGING : CallInfo.State.ALERTING,
            otherInfoNumber = call.RemoteCallerNumber,
            otherInfoName = call.RemoteCallerName,
            myInfoIscaller = !call.isIncomingCall,
            otherInfoIscaller = call.isIncomingCall
        };
    }
}
