/*
 * Plays WAV files from folders under the application's startup directory for an incoming ring, an
 * outgoing ringback and a hold beep, using the Windows PlaySound API asynchronously. The ring and
 * beep methods first check the user's ringer setting in the database and return silently when it
 * is disabled. All start methods record PlaySound's success in one shared static flag, and
 * StopRinging_file only issues a stop when that flag is set. Starting a new async sound replaces
 * whatever is currently playing.
 */
using jalnorel;
using softphone;
using System;
using System.Runtime.InteropServices;

namespace Softphone.Sources.Calls
{
    internal class IncomingCallRinger
    {
        private static readonly WindowMessage Message = new WindowMessage(log4net.LogManager.GetLogger(typeof(IncomingCallRinger)));
        /// <summary>
        /// True when the most recent start call reported success; StopRinging_file reads it to
        /// decide whether a stop call is needed.
        /// </summary>
        private static bool Already_PlaySound = false;
        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        private static extern bool PlaySound(string pszSound, nint hmod, int fdwSound);

        /// <summary>
        /// Only SND_FILENAME, SND_LOOP and SND_ASYNC are combined below, e.g. 131072 | 8 | 1 =
        /// 131081, passed as the int flags argument.
        /// </summary>
        private const long SND_APPLICATION = 128;
        private const long SND_ALIAS = 65536;
        private const long SND_ALIAS_ID = 1114112;
        private const long SND_ASYNC = 1;
        private const long SND_FILENAME = 131072;
        private const long SND_LOOP = 8;
        private const long SND_MEMORY = 4;
        private const long SND_NODEFAULT = 2;
        private const long SND_NOSTOP = 16;
        private const long SND_NOWAIT = 8192;
        private const long SND_PURGE = 64;
        private const long SND_RESOURCE = 262148;
        private const long SND_SYNC = 0;


        [DllImport("winmm.dll", EntryPoint = "waveOutSetVolume")]
        public static extern int waveOutSetVolume(nint hwo, uint dwVolume);

        [DllImport("winmm.dll", EntryPoint = "waveOutGetVolume")]
        public static extern int waveOutGetVolume(nint hwo, out uint dwVolume);


        public static void StartRinging_file()
        {
            // A missing, empty or whitespace-only setting counts as enabled; any other value
            // except "1", such as "0", returns without playing.
            var ringer_enabled = Tools.Inst.GetStringDB(Tools.table.user_param, "ringer_enabled");
            if (!string.IsNullOrWhiteSpace(ringer_enabled) && ringer_enabled.CompareTo("1") != 0)
            {
                return;
            }
            // The registry value is a bare ringer name without extension; null or empty falls back
            // to Normal.wav.
            var wav_file_name = Tools.Inst.GetStrRegistry("selected_ringer");
            string wav_ringer_path;
            if (wav_file_name == null || wav_file_name.Length == 0)
            {
                wav_ringer_path = "ringers\\ring\\Normal.wav";

                Already_PlaySound = PlaySound(
                    System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, wav_ringer_path),
                    new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
                return;
            }
            // For example, "Classic" resolves to ringers\ring\Classic.wav under the startup
            // folder.
            wav_ringer_path = "ringers\\ring\\" + wav_file_name + ".wav";
            Already_PlaySound = PlaySound(
                System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, wav_ringer_path),
                new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));

    
        }

        public static void StartRingback_file()
        {
            // Ringback ignores the ringer_enabled setting and always attempts to play.
            Message.Debug("(IncomingCallRinger::StartRingingBack) Ringback");

            var wav_ringer_path = "ringers\\ringback\\ringback.wav";
            Already_PlaySound = PlaySound(
                System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, wav_ringer_path),
                new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
        }

        public static void StartRinging_file(string name)
        {
            var ringer_enabled = Tools.Inst.GetStringDB(Tools.table.user_param, "ringer_enabled");
            if (!string.IsNullOrWhiteSpace(ringer_enabled) && ringer_enabled.CompareTo("1") != 0)
            {
                return;
            }
            // The name is used as given, so the caller must include the .wav extension.
            var wav_ringer_path = "ringers\\ring\\" + name;


            Already_PlaySound = PlaySound(
                System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, wav_ringer_path),
                new IntPtr(0), (int)(SND_FILENAME | SND_LOOP | SND_ASYNC));
        }

        public static void StartBeep_file()
        {
            var ringer_enabled = Tools.Inst.GetStringDB(Tools.table.user_param, "ringer_enabled");
            if (!string.IsNullOrWhiteSpace(ringer_enabled) && ringer_enabled.CompareTo("1") != 0)
            {

                return;
            }
            var wav_ringer_path = "ringers\\hold\\beep.wav";
            // Without SND_LOOP the beep plays once, but the flag is still set so a stop can cut it
            // short.
            Already_PlaySound = PlaySound(
                System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, wav_ringer_path),
                new IntPtr(0), (int)(SND_FILENAME | SND_ASYNC));
        }

        public static void StopRinging_file()
        {
            if (Already_PlaySound)
            {
                // A null sound name stops the currently playing async sound; the flag is reset
                // afterwards even when no stop was sent.
                PlaySound(null, new IntPtr(0), 0);
            }
            Already_PlaySound = false;
        }
    }
}
