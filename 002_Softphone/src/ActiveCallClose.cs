using System.Linq;
using Softphone.Sources.Calls;
using CallInfo = jalnorel.WindowsApi.CallInfo;
using SipCall = Softphone.Sources.Calls.SipCall;

namespace softphone
{
    public partial class ActiveCall
    {
        /// <summary>
        /// Raccroche l'appel du bouton : un SipCall ou un CallInfo, par amsip en mode softphone, par le CTI sinon.
        /// </summary>
        public void OnClickClose(object tag)
        {
            Message.Debug("(ActiveCall::OnClickClose) my_line lineid [" + Tools.Inst.LineInfo.full_line_id_select + "]");
            CallInfo info = tag as CallInfo;
            if (MainWindow.ActiveCTI)
            {
                SipCall sip = tag as SipCall ?? ManagePanel.Amsip.SipCallCollection.FirstOrDefault(s => info != null && s.CallId == info.callId);
                if (sip != null)
                {
                    ManagePanel.Amsip.AmsipSessionStop(sip);
                }
            }
            else if (info != null)
            {
                Tools.Inst.WindowsApi.RcHangup(Tools.Inst.LineInfo.line_id_select, info.callId);
            }
        }
    }
}
