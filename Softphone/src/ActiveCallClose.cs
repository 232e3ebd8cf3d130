using System.Collections.Generic;
using System.Linq;
using Softphone.Sources.Calls;
using CallInfo = jalnorel.WindowsApi.CallInfo;
using SipCall = Softphone.Sources.Calls.SipCall;

namespace softphone
{
    public partial class ActiveCall
    {
        /// <summary>
        /// Holds, for each SipCall CallId, the "hold/count" text last seen by ForgetChangedSipRows,
        /// so a change can be spotted on the next pass.
        /// </summary>
        private Dictionary<ulong, string> _sipRows = new Dictionary<ulong, string>();

        /// <summary>
        /// Un appel SIP en attente reste ACTIVE : ManageList lit l'attente sur le SipCall et ne refait une ligne que si
        /// l'état change. Quand l'attente d'un appel SIP change, ou le nombre d'appels, sa ligne est oubliée pour que
        /// ManageList la refasse (reprise, ou permutation et transfert à deux appels).
        /// </summary>
        public void ForgetChangedSipRows()
        {
            List<SipCall> calls = ManagePanel.Amsip.SipCallCollection;
            Dictionary<ulong, string> rows = new Dictionary<ulong, string>();
            foreach (SipCall sip in calls)
            {
                // The text changes when this call's hold state changes or when the number of calls
                // changes. A call going from alone to one of two therefore gets a new text.
                rows[sip.CallId] = sip.audio_isonhold + "/" + calls.Count;
                // A call seen for the first time has no stored text, so it is kept. Only a stored
                // text that differs makes ManageList rebuild the row.
                if (_sipRows.TryGetValue(sip.CallId, out string shown) && shown != rows[sip.CallId])
                {
                    _activeCallList.Remove(sip.CallId);
                }
            }
            // Replacing the whole map drops calls that have ended, so they are never compared
            // again.
            _sipRows = rows;
        }

        /// <summary>
        /// Raccroche l'appel du bouton : un SipCall ou un CallInfo, par amsip en mode softphone, par le CTI sinon.
        /// </summary>
        public void OnClickClose(object tag)
        {
            Message.Debug("(ActiveCall::OnClickClose) my_line lineid [" + Tools.Inst.LineInfo.full_line_id_select + "]");
            CallInfo info = tag as CallInfo;
            if (MainWindow.ActiveCTI)
            {
                // A CallInfo tag is matched to the SipCall with the same call id. With no match,
                // or a tag of another type, nothing is hung up.
                SipCall sip = tag as SipCall ?? ManagePanel.Amsip.SipCallCollection.FirstOrDefault(s => info != null && s.CallId == info.callId);
                if (sip != null)
                {
                    ManagePanel.Amsip.AmsipSessionStop(sip);
                }
            }
            else if (info != null)
            {
                // On this path only a CallInfo tag hangs up, using the selected line id.
                Tools.Inst.WindowsApi.RcHangup(Tools.Inst.LineInfo.line_id_select, info.callId);
            }
        }
    }
}
