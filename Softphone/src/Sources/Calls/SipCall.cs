using System.ComponentModel;
using System.Windows.Controls;
using softphone;

namespace Softphone.Sources.Calls
{
    /// <summary>
    /// Etats d'un appel SIP (SipCall.state), dans leur ordre.
    /// </summary>
    public static class CallState
    {
        public const int Unknow = 0;
        public const int Calling = 1;
        public const int Active = 2;
        public const int Terminated = 3;
    }

    /// <summary>
    /// Un appel SIP d'amsip : ses identifiants de session, son état et la durée affichée.
    /// </summary>
    public class SipCall
    {
        private long _seconds;

        public int tid { get; set; }
        public int cid { get; set; }
        public int did { get; set; }
        public int state { get; set; }
        public int cid_code { get; set; }
        public string cid_status { get; set; }

        /// <summary>Rang de l'appel, de 1 à 4.</summary>
        public ulong CallIdx { get; set; }

        /// <summary>L'identifiant de l'appel dans la liste des appels (CallInfo.callId) : son rang.</summary>
        public ulong CallId => CallIdx;

        public string RemoteCallerName { get; set; } = "";
        public string RemoteCallerNumber { get; set; } = "";
        public int audio_isonhold { get; set; }
        public int audio_ismuted { get; set; }
        public bool isIncomingCall { get; set; }
        public int transfer_cid { get; set; }
        public int transfer_did { get; set; }
        public int refer_cid { get; set; }
        public int refer_did { get; set; }

        /// <summary>Durée de l'appel, affichée dans ses lignes (MinutesApp, MinutesNotif).</summary>
        public string AttenteDuration { get; set; }

        public TextBlock MinutesApp { get; set; }
        public TextBlock MinutesNotif { get; set; }

        /// <summary>Le chronomètre de l'appel : chaque seconde, sa durée est affichée.</summary>
        public System.Windows.Forms.Timer TimerClock { get; } = new System.Windows.Forms.Timer { Interval = 1000 };

        public SipCall()
        {
            TimerClock.Tick += (sender, e) =>
            {
                // The increment comes first, so the first tick after one second displays 1, not 0.
                AttenteDuration = Tools.Inst.GetTimeFormat(++_seconds);
                // The TextBlocks may not be attached yet; the duration string is still updated so
                // it can be shown later.
                if (MinutesApp != null) MinutesApp.Text = AttenteDuration;
                if (MinutesNotif != null) MinutesNotif.Text = AttenteDuration;
            };
        }

        /// <summary>
        /// Adds the timer to the container so the timer is disposed along with it. _seconds is
        /// never reset, so starting the same call's timer again continues the count from where it
        /// stopped.
        /// </summary>
        public void StartTimer(IContainer components)
        {
            components.Add(TimerClock);
            TimerClock.Start();
        }
    }
}
