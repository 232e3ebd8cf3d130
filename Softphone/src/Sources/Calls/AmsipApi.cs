using log4net;
using jalnorel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using static Softphone.Sources.Calls.AmsipApi;

namespace Softphone.Sources.Calls
{

    public class AmsipApi
    {
        const long SND_APPLICATION = 0x80;
        const long SND_ALIAS = 0x10000;
        const long SND_ALIAS_ID = 0x110000;
        const long SND_ASYNC = 0x1;
        const long SND_FILENAME = 0x00020000;
        const long SND_LOOP = 0x0008;
        const long SND_MEMORY = 0x0004;
        const long SND_NODEFAULT = 0x0002;
        const long SND_NOSTOP = 0x0010;
        const long SND_NOWAIT = 0x00002000;
        const long SND_PURGE = 0x0040;
        const long SND_RESOURCE = 0x00040004;
        const long SND_SYNC = 0x0;

        WindowMessage Message = new(LogManager.GetLogger(typeof(AmsipApi)));

        public const int AMSIP_OPTION_TLS_CHECK_CERTIFICATE = 0;
        public const int AMSIP_OPTION_ENABLE_P_SESSION_TYPE = 1;
        public const int AMSIP_OPTION_ENABLE_AUTOMATIC_RFC5168 = 2;
        public const int AMSIP_OPTION_ENABLE_SDPSETUPPARAMETER = 3;
        public const int AMSIP_OPTION_SET_SRTP_CRYPTO_SUITE = 4;
        public const int AMSIP_OPTION_TLS_SET_CERTIFICATES = 5;
        public const int AMSIP_OPTION_ENABLE_ZRTP = 6;
        public const int AMSIP_OPTION_ENABLE_X_AM_STATS = 8;

        public const int AMSIP_OPTION_SET_INITIALAUDIOPORT = 1001;
        public const int AMSIP_OPTION_ENABLE_SYMMETRICRTP = 1002;
        public const int AMSIP_OPTION_ENABLE_RPORT = 1003;
        public const int AMSIP_OPTION_ENABLE_NAPTR = 1005;
        public const int AMSIP_OPTION_ENABLE_OPTIONNAL_ENCRYPTION = 1006;
        public const int AMSIP_OPTION_SET_KEEPALIVE_INTERVAL = 1007;
        public const int AMSIP_OPTION_SET_SIP_DSCP = 1008;
        public const int AMSIP_OPTION_SET_AUDIO_DSCP = 1009;
        public const int AMSIP_OPTION_SET_VIDEO_DSCP = 1010;
        public const int AMSIP_OPTION_SET_TEXT_DSCP = 1011;
        public const int AMSIP_OPTION_SET_UDPFTP_DSCP = 1012;
        public const int AMSIP_OPTION_SET_DNS_CACHE = 1013;
        public const int AMSIP_OPTION_SET_AUDIO_RTP_PROFILE = 1014;
        public const int AMSIP_OPTION_SET_VIDEO_RTP_PROFILE = 1015;
        public const int AMSIP_OPTION_SET_TEXT_RTP_PROFILE = 1016;
        public const int AMSIP_OPTION_SET_UDPFTP_RTP_PROFILE = 1017;
        public const int AMSIP_OPTION_SET_STUN_SERVER_NOICE = 1018;
        public const int AMSIP_OPTION_SET_STUN_SERVER = 1019;
        public const int AMSIP_OPTION_SET_TURN_SERVER = 1020;
        public const int AMSIP_OPTION_SET_IPV4_FOR_GATEWAY = 1021;
        public const int AMSIP_OPTION_ENABLE_DNS_CACHE = 1022;
        public const int AMSIP_OPTION_ENABLE_FILTER = 1023;
        public const int AMSIP_OPTION_DISABLE_FILTER = 1024;
        public const int AMSIP_OPTION_AUTO_MASQUERADE_CONTACT = 1025;
        public const int AMSIP_OPTION_SET_TURN_SERVER_LOGIN = 1026;
        public const int AMSIP_OPTION_SET_TURN_SERVER_PASSWORD = 1027;
        public const int AMSIP_OPTION_SET_SCREENSHARING_RTP_PROFILE = 1028;
        public const int AMSIP_OPTION_SET_DATAEVENTS_RTP_PROFILE = 1029;
        public const int AMSIP_OPTION_ENABLE_UNENCRYPTED_SRTCP = 1030;
        public const int AMSIP_OPTION_ENABLE_FINGERPRINT = 1031;
        public const int AMSIP_OPTION_ENABLE_HOST_CANDIDATE = 1032;
        public const int AMSIP_OPTION_NAPTR_LOOKUP = 1033;
        public const int AMSIP_OPTION_ENABLE_OUTBOUND = 1034;
        public const int AMSIP_OPTION_ENABLE_RTCPMUX = 1035;
        public const int AMSIP_OPTION_SET_OC_PORT_RANGE = 1036;
        public const int AMSIP_OPTION_RESET_SIP_CONNECTION = 1037;

        // 1200-1399 eXosip2 context options
        public const int AMSIP_OPTION_SET_HEADER_USER_AGENT = 1200;
        public const int AMSIP_OPTION_SET_SESSIONTIMERS = 1201;
        public const int AMSIP_OPTION_SET_HEADER_DATE = 1202;
        public const int AMSIP_OPTION_SET_HEADER_SUPPORTED = 1203;
        public const int AMSIP_OPTION_SET_HEADER_ALLOWED = 1204;
        public const int AMSIP_OPTION_SET_HEADER_ALLOWED_EVENTS = 1205;
        public const int AMSIP_OPTION_SET_HEADER_ACCEPT = 1206;
        public const int AMSIP_OPTION_SET_CALLBACK_WAKELOCK = 1207;
        public const int AMSIP_OPTION_SET_SIP_INSTANCE = 1208;

        // 2000+ others sip config options
        public const int AMSIP_OPTION_SET_NORTPPROXY = 2000;
        public const int AMSIP_OPTION_SET_HEADER_SHORT_USER_AGENT = 2001;
        public const int AMSIP_OPTION_SET_TSC_SERVER = 2002;
        public const int AMSIP_OPTION_ENABLE_AUTOANSWERBYE = 2003;
        public const int AMSIP_OPTION_ENABLE_IPV6 = 2004;
        public const int AMSIP_OPTION_ENABLE_REUSE_TCP_PORT = 2005;

        //5000-5999 general audio config options
        public const int AMSIP_OPTION_AUDIO_SET_RATE = 5000;
        public const int AMSIP_OPTION_AUDIO_SET_JITTER = 5001;
        public const int AMSIP_OPTION_AUDIO_ENABLE_VAD = 5002;
        public const int AMSIP_OPTION_AUDIO_ENABLE_AGC = 5003;
        public const int AMSIP_OPTION_AUDIO_ENABLE_DENOISE_LEVEL = 5004;
        public const int AMSIP_OPTION_AUDIO_ENABLE_PLC = 5005;
        public const int AMSIP_OPTION_AUDIO_ENABLE_CNG = 5006;
        public const int AMSIP_OPTION_AUDIO_ENABLE_VARIABLESAMPLERATE = 5007;
        public const int AMSIP_OPTION_AUDIO_ENABLE_AEC = 5008;
        public const int AMSIP_OPTION_AUDIO_ENABLE_EL = 5009;
        public const int AMSIP_OPTION_AUDIO_ENABLE_EQUALIZER = 5010;
        public const int AMSIP_OPTION_AUDIO_SET_CALLBACK = 5011;
        public const int AMSIP_OPTION_AUDIO_SET_VOLUME_PLAYBACK_GAIN = 5012;
        public const int AMSIP_OPTION_AUDIO_SET_VOLUME_CAPTURE_GAIN = 5013;
        public const int AMSIP_OPTION_AUDIO_ENABLE_WEBRTC_APM = 5014;
        public const int AMSIP_OPTION_AUDIO_ENABLE_MIXER = 5017;
        public const int AMSIP_OPTION_AUDIO_SET_AUDIO_POLICY = 5018;
        public const int AMSIP_OPTION_AUDIO_ENABLE_DTMF_PLAYBACK = 5019;
        public const int AMSIP_OPTION_AUDIO_SET_RECORD_CALLBACK = 5020;

        //6000-6999 general video config options
        public const int AMSIP_OPTION_VIDEO_WEBCAM_FPS = 0;
        public const int AMSIP_OPTION_VIDEO_FORCE_ENCODER_FPS = 1;
        public const int AMSIP_OPTION_VIDEO_ENCODER_REUSE_BITRATE = 2;
        public const int AMSIP_OPTION_VIDEO_ENABLE_VIDEO = 6000;
        public const int AMSIP_OPTION_VIDEO_SET_IMAGE_CALLBACK = 6001;
        public const int AMSIP_OPTION_VIDEO_SET_BACKGROUND_COLOR = 6002;
        public const int AMSIP_OPTION_VIDEO_SET_SELFVIEW_SCALEFACTOR = 6003;
        public const int AMSIP_OPTION_VIDEO_SET_SELFVIEW_MODE = 6004;
        public const int AMSIP_OPTION_VIDEO_SET_SELFVIEW_POSITION = 6005;
        public const int AMSIP_OPTION_VIDEO_GET_SELFVIEW_POSITION = 6006;
        public const int AMSIP_OPTION_VIDEO_SET_NOWEBCAM_FILE = 6007;
        public const int AMSIP_OPTION_VIDEO_SET_JITTER = 6008;

        //7000-7999 general screensharing config options
        public const int AMSIP_OPTION_SCREENSHARING_SET_IMAGE_CALLBACK = 7001;
        public const int AMSIP_OPTION_SCREENSHARING_SETUP = 7002;

        private string uuid;

        private int debug_level = 6;

        private string ident = "";
        private string passw = "";

        private string stun = "";

        private string domain = "";
        private string proxy = "";
        private string[] codecs = new string[10];

        public string hold_file = @"Ringtone/Ringing/calling.wav";
        public static string ringback_file = @"Ringtone/Ringing/calling.wav";

        public string rid_status = "Please register!";

        public int initialized = 0;
        public int rid = 0;
        /* sip registre code */
        public int rid_code = 0;

        public Hashtable pending_calls = new Hashtable();
        public Hashtable pending_dialogs = new Hashtable();

        [DllImport("amsip/amsip.dll")]
        static extern int am_init(byte[] strName, int debug_level);

        [DllImport("amsip/amsip.dll")]
        static extern int am_reset(byte[] strName, int debug_level);

        [DllImport("amsip/amsip.dll")]
        static extern int am_quit();

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_load_plugins(byte[] strName);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_debug(byte[] strName, int show_traces);

        [DllImport("amsip/amsamediastreamer2.dll")]
        static extern int ms_exit();

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_option(int option, [MarshalAs(UnmanagedType.AsAny)]object o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_option2(int option, on_wakelock_cb o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_conference_set_audio_option(int conf_id, int option, [MarshalAs(UnmanagedType.AsAny)]object o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_conference_set_video_option(int conf_id, int option, [MarshalAs(UnmanagedType.AsAny)]object o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_conference_set_video_option2(int conf_id, int option, on_new_image_cb o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_conference_set_screensharing_option(int conf_id, int option, [MarshalAs(UnmanagedType.AsAny)]object o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_conference_set_screensharing_option2(int conf_id, int option, on_new_image_cb o);

        [DllImport("amsip/amsip.dll")]
        static extern int am_network_start(byte[] transport, int maxfd);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_password(byte[] realm, byte[] username, byte[] passwd);

        [DllImport("amsip/amsip.dll")]
        static extern int am_register_start(byte[] from, byte[] to, byte[] proxy, int expire_seconds);

        [DllImport("amsip/amsip.dll")]
        static extern int am_register_refresh(int rid, int expire_seconds);

        [DllImport("amsip/amsip.dll")]
        static extern int am_register_stop(int rid);

        [DllImport("amsip/amsip.dll")]
        static extern int am_register_send_star(byte[] from, byte[] to, byte[] proxy);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_start(byte[] from, byte[] to, byte[] proxy, byte[] route);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_refresh(int cid);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_start_with_video(byte[] from, byte[] to, byte[] proxy, byte[] route);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_start_screensharing(byte[] from, byte[] to, byte[] proxy, byte[] route);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_answer(int cid, int tid, int code, int send_date);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_redirect(int cid, int tid, int code, byte[] location);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_stop(int cid, int did, int sip_code);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_refer(int did, byte[] location, byte[] fromuri);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_STRING256
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] uri;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_referto(int did, ref AM_STRING256 uri, int keep_referto_header);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_find_by_replaces(IntPtr msg);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_send_notify(int did, byte[] subscription_state, byte[] content_type, byte[] body, int bodylen);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_reject_video(int did, int reject_when_video_stream);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_hold(int did, byte[] hold_file);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_off_hold(int did);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_mute(int did);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_unmute(int did);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_add_video(int did);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_BANDWIDTH_STATS
        {
            public float upload_rate;
            public float download_rate;
            public int incoming_received; /* packets */
            public int incoming_expected; /* packets */
            public int incoming_packetloss; /* packets */
            public int incoming_outoftime; /* packets */
            public int incoming_notplayed; /* packets that could not be played in concealement mode */
            public int incoming_discarded; /* packets */
            public int outgoing_sent; /* packets */
            public float incoming_average_jitter;
            public float rtcp_upload_rate;
            public float rtcp_download_rate;
            public float rtp_upload_rate;
            public float rtp_download_rate;
            public float other_upload_rate;
            public float other_download_rate;
            public float bad_downlnoad_rate;
            public int reserved1,reserved2,reserved3,reserved4;
        }

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_audio_bandwidth(int did, ref AM_BANDWIDTH_STATS audio_stats);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_video_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_screensharing_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_dataevents_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_answer_request(int tid, int did, int code);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_record(int cid, byte[] name);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_conference_attach(int conf_id, int cid, int did);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_adapt_audio_bitrate(int did, int percent);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_adapt_video_bitrate(int did, int percent);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_send_rtp_dtmf(int did, char dtmf);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_select_in_sound_card(int indexIn);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_select_out_sound_card(int indexOut);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_SNDCARD
        {
            public int card;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] name;
            public int capabilities;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] driver_type;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_find_in_sound_card(ref AM_SNDCARD a);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_find_out_sound_card(ref AM_SNDCARD a);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_volume_in_sound_card(int card, int volume);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_volume_out_sound_card(int card, int flag, int volume);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_get_volume_in_sound_card(int card);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_get_volume_out_sound_card(int card, int flag);

        [DllImport("amsip/amsip.dll")]
        static extern int am_player_start(int card, byte[] filename, int aloop);

        [DllImport("amsip/amsip.dll")]
        static extern int am_player_stop(int card);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_CAMERA
        {
            public int card;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] name;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_find_camera(ref AM_CAMERA a);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_CODEC_ATTR
        {
            public int ptime;
            public int maxptime;
            public int bandwidth;
            public int higher_bitrate;
            public int initial_bitrate;
            public int lower_bitrate;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_codec_attr_modify(ref AM_CODEC_ATTR a);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_CODEC_INFO
        {
            public int enable;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string name;
            public int payload;
            public int freq;
            public int mode;
            public int vbr;
            public int cng;
            public int vad;
            public int dtx;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_codec_info_modify(ref AM_CODEC_INFO a, int index);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_VIDEO_CODEC_ATTR
        {
            public int ptime;
            public int maxptime;
            public int upload_bandwidth;
            public int download_bandwidth;
            public int higher_bitrate;
            public int initial_bitrate;
            public int lower_bitrate;
            public int enable_frameresize;
            public int higher_framerate;
            public int lower_framerate;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_video_codec_attr_modify(ref AM_VIDEO_CODEC_ATTR a);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_VIDEO_CODEC_INFO
        {
            public int enable;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string name;
            public int payload;
            public int freq;
            public int mode;
            public int vbr;
            public int cng;
            public int vad;
            public int dtx;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_video_codec_info_modify(ref AM_VIDEO_CODEC_INFO a, int index);


        [DllImport("amsip/amsip.dll")]
        static extern int am_message_answer(int tid, int code);

        [DllImport("amsip/amsip.dll")]
        static extern int am_event_get(ref EXOSIP_EVENT evt);

        [DllImport("amsip/amsip.dll")]
        static extern int am_event_release(ref EXOSIP_EVENT evt);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_get_header(IntPtr msg, byte[] headername, ref AM_HEADER mheader);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_get_bodyinfo(IntPtr msg, int attachement_idx, ref AM_BODYINFO mbodyinfo);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_release_bodyinfo(ref AM_BODYINFO mbodyinfo);

        [StructLayout(LayoutKind.Sequential)]
        struct AM_MESSAGEINFO
        {
            public int answer_code;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string method;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] reason;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] target;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] sip_from;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] sip_to;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] sip_contact;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] sip_call_id;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_get_messageinfo(IntPtr msg, ref AM_MESSAGEINFO minfo);

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_NAMEADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] scheme;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] displayname;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] username;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] host;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] port;
        };

        [DllImport("amsip/amsip.dll")]
        static extern int am_helper_get_nameaddr_info(byte[] nameaddr, ref AM_NAMEADDR minfo);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_get_audio_rtpdirection(IntPtr msg);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_get_video_rtpdirection(IntPtr msg);

        [StructLayout(LayoutKind.Sequential)]
        public struct MST140Block
        {
            public int size;
            public IntPtr utf8_string;
        }

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_get_dataevents(int did, ref MST140Block T140Block);

        [DllImport("amsip/amsip.dll")]
        static extern int am_session_send_dataevents(int did, ref MST140Block T140Block);

        [DllImport("amsip/amsip.dll")]
        static extern int am_insubscription_answer(int tid, int did, int code);

        [DllImport("amsip/amsip.dll")]
        static extern int am_insubscription_build_notify(int did, int subscription_status, int subscription_reason, ref IntPtr notify);

        [DllImport("amsip/amsip.dll")]
        static extern int am_insubscription_send_request(int did, IntPtr notify);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_set_body(IntPtr notify, byte[] ctt, byte[] body, int body_size);

        [DllImport("amsip/amsip.dll")]
        static extern int am_message_set_header(IntPtr message, byte[] header_name, byte[] header_value);

        [DllImport("amsip/amsip.dll")]
        static extern int am_subscription_build_initial_refer(byte[] identity, byte[] url, byte[] proxy, byte[] route, byte[] accept, byte[] refer_to, byte[] referred_by, ref IntPtr arefer);

        [DllImport("amsip/amsip.dll")]
        static extern int am_subscription_start_with_initial_request(IntPtr arefer);

        public struct AM_OPTION_AEC
        {
            public int enable;
            public int frame_size;
            public int tail_length;
            public int AecAutoMode;
            public int AecNLP;
            public int AecCNG;
            public int NS;
            public int AGC;
        };

        public struct AM_OPTION_WEBRTC_APM
        {
            public int enable;
            public int aec;
            public int aec_drift_compensation;
            public int aec_enable_metrics;
            public int aec_delay_logging;
            public int aec_suppression_level;
            public int aecm;
            public int aecm_comfort_noise;
            public int aecm_routing_mode;
            public int ns;
            public int ns_level;
            public int agc;
            public int agc_mode;
            public int agc_target_level_dbfs;
            public int agc_compression_gain_db;
            public int vad;
            public int high_pass_filter;
        };

        public int API_am_option_enable_echo_canceller(bool enable_aec, bool enable_old_aec)
        {
            if (initialized == 0) return -1;
            if (enable_old_aec == true)
            {
                AM_OPTION_AEC lparam = new AM_OPTION_AEC
                {
                    enable = 0,
                    frame_size = 128,
                    tail_length = (1024 * 2)
                };
                if (enable_aec == true)
                {
                    lparam.enable = 1;
                }
                return am_option_conference_set_audio_option(
                  0, AMSIP_OPTION_AUDIO_ENABLE_AEC, lparam
                );
            }
            else
            { // WEBRTC APM
                AM_OPTION_WEBRTC_APM lparam = new AM_OPTION_WEBRTC_APM
                {
                    enable = 0
                };
                if (enable_aec == true)
                {
                    lparam.enable = 1;
                }
                lparam.agc = 1;
                lparam.agc_mode = 1;
                lparam.agc_target_level_dbfs = 15;
                lparam.agc_compression_gain_db = 9;
                lparam.ns = 1;
                lparam.ns_level = 3;
                lparam.aec = 1;
                lparam.aec_suppression_level = 2;
                lparam.aec_delay_logging = 1;
                lparam.high_pass_filter = 1;
                return am_option_conference_set_audio_option(
                    0, AMSIP_OPTION_AUDIO_ENABLE_WEBRTC_APM, lparam
                );
            }
        }

        internal void API_am_select_audio_in(int indexIn)
        {
            am_option_select_in_sound_card(indexIn);
        }
        internal void API_am_select_audio_out(int indexOut)
        {
            am_option_select_out_sound_card(indexOut);
        }
        internal void API_am_select_audios(int indexIn, int indexOut)
        {
            am_option_select_in_sound_card(indexIn);
            am_option_select_out_sound_card(indexOut);
        }

        public void API_on_record_data_cb(IntPtr userdata, int id, IntPtr arg)
        {
            return;
        }

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_select_movie_player(int did, int video_source);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_select_video_source(int did, int video_source);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_videosource_input_rate(int did, int sampling_rate);

        [DllImport("amsip/amsip.dll")]
        static extern int am_option_set_videosource_preferred_sourceformats(int did, int preferred_size);



        public int API_am_option_find_in_sound_card(ref AM_SNDCARD sndcard)
        {
            if (initialized == 0) return -1;
            return am_option_find_in_sound_card(ref sndcard);
        }

        public int API_am_option_find_out_sound_card(ref AM_SNDCARD sndcard)
        {
            if (initialized == 0) return -1;
            return am_option_find_out_sound_card(ref sndcard);
        }

        public int API_am_option_find_camera(ref AM_CAMERA camera)
        {
            if (initialized == 0) return -1;
            return am_option_find_camera(ref camera);
        }

        public int API_am_reset()
        {
            string version = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.user_param, "version");
            return am_reset(Encoding.UTF8.GetBytes(softphone.Tools.AppName + "Win/" + version), debug_level);
        }

        public int API_am_init(
                Amsip ctx,
                string uuid,
                string ident, string passw,
                string domain, string proxy,
                string stun,
                string[] codecs)
        {
            this.uuid = uuid;
            this.ident = ident;
            this.passw = passw;
            this.domain = domain;
            this.proxy = proxy;
            this.stun = stun;
            this.codecs = codecs;

            int i = 0;

            string version = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.user_param, "version");

            if (this.initialized == 0)
            {
                this.initialized = 1;
                i = am_init(Encoding.UTF8.GetBytes(softphone.Tools.AppName + "Win/" + version), this.debug_level);
                if (i < 0)
                {
                    this.initialized = 0;
                    this.rid_status = "Failed to init amsip, Pls restart!";
                    return i;
                }

                AM_SNDCARD sndcard = new()
                {
                    card = 0
                };

                i = API_am_option_find_out_sound_card(ref sndcard);

                if (i >= 0 && ConvertToUTF8(sndcard.driver_type) != "WASAPI")
                {
                    string plugins_relative_path = @"plugins-amsip\";
                    string plugins_path = Path.Combine(System.Windows.Forms.Application.StartupPath, plugins_relative_path);
                    i = am_option_load_plugins(Encoding.UTF8.GetBytes(plugins_path));
                    if (i < 0)
                    {
                        Message.Error("(AmsipApi::Init) am_option_load_plugins failed:" + plugins_path);
                    }
                }
            }
            else
            {
                this.rid = 0;
                this.rid_code = 0;
                this.rid_status = "Please register!";

                i = am_reset(Encoding.UTF8.GetBytes(softphone.Tools.AppName + "Win/" + version), this.debug_level);
                if (i < 0)
                {
                    this.rid_status = "Failed to reset amsip, Pls restart!";
                    return i;
                }
            }

            am_option_set_option(AMSIP_OPTION_DISABLE_FILTER, "MSFileRecOpusByChunk");
            am_option_set_option(AMSIP_OPTION_ENABLE_FILTER, "MSFileRec"); // used for recording calls

            for (int ising = 0; ising < 5; ising++)
            {
                AM_SNDCARD m_sndcard = new()
                {
                    card = ising
                };
                i = API_am_option_find_out_sound_card(ref m_sndcard);
                if (i >= 0)
                {
                    Message.Debug("(AmsipApi::Init) out card b => "
                      + ConvertToUTF8(m_sndcard.driver_type)
                      + " | " + ConvertToUTF8(m_sndcard.name)
                      + " | " + m_sndcard.card.ToString()
                      + " | " + m_sndcard.capabilities.ToString());
                }

                i = API_am_option_find_in_sound_card(ref m_sndcard);
                if (i >= 0)
                {
                    Message.Debug("(AmsipApi::Init) in card:"
                      + ConvertToUTF8(m_sndcard.driver_type)
                      + " " + ConvertToUTF8(m_sndcard.name));
                }
            }

            int i_ipv6 = am_option_set_option(AMSIP_OPTION_ENABLE_IPV6, 2);
            int i_ice = am_option_set_option(AMSIP_OPTION_ENABLE_X_AM_STATS, 1);

            /* DSCP is used to tag mediastream packets. */
            int q_audio = am_option_set_option(AMSIP_OPTION_SET_AUDIO_DSCP, 46);

            int i_dtmfxr = am_option_set_option(AMSIP_OPTION_ENABLE_RTCPMUX, 1);

            am_option_conference_set_video_option(0, AMSIP_OPTION_VIDEO_WEBCAM_FPS, 30.0F);
            am_option_conference_set_video_option(0, AMSIP_OPTION_VIDEO_FORCE_ENCODER_FPS, 30.0F);

            int q_reuse_samplerate = am_option_set_option(AMSIP_OPTION_AUDIO_SET_RATE, 32000);

            am_option_conference_set_audio_option(0, AMSIP_OPTION_AUDIO_SET_JITTER, -80);
            am_option_conference_set_video_option(0, AMSIP_OPTION_VIDEO_SET_JITTER, -40);

            int i_nortp = am_option_set_option(AMSIP_OPTION_ENABLE_OPTIONNAL_ENCRYPTION, 0);
            am_option_set_option(AMSIP_OPTION_SET_AUDIO_RTP_PROFILE, "RTP/AVP");
            am_option_set_option(AMSIP_OPTION_SET_VIDEO_RTP_PROFILE, "RTP/AVP");
            am_option_set_option(AMSIP_OPTION_SET_SCREENSHARING_RTP_PROFILE, "RTP/AVP");
            am_option_set_option(AMSIP_OPTION_SET_DATAEVENTS_RTP_PROFILE, "RTP/AVP");

            am_option_set_option(AMSIP_OPTION_SET_HEADER_ALLOWED, "INVITE, ACK, BYE, OPTIONS, CANCEL, INFO, UPDATE, REFER, NOTIFY, MESSAGE");
            am_option_set_option(AMSIP_OPTION_SET_HEADER_SUPPORTED, "timer, 100rel");
            am_option_set_option(AMSIP_OPTION_SET_HEADER_DATE, 1);

            AM_OPTION_OC_PORT_RANGE lp_range = new()
            {
                min_port = 50000,
                max_port = 50100
            };

            am_option_set_option(AMSIP_OPTION_ENABLE_AUTOANSWERBYE, 0);

            AM_CODEC_ATTR lattr = new()
            {
                ptime = 0
            };

            am_codec_attr_modify(ref lattr);

            int bandwidth_up = 64;
            int bandwidth_down = 64;
            API_am_video_codec_attr_modify(bandwidth_up, bandwidth_down);
            am_option_set_option(AMSIP_OPTION_ENABLE_OUTBOUND, 1);

            AM_TLS_CTX tls_ctx = new AM_TLS_CTX();
            tls_ctx.client.priv_key_pw = "";
            tls_ctx.client.priv_key = "";
            tls_ctx.client.cert = "";
            tls_ctx.client.public_key_pinned = "";
            tls_ctx.root_ca_cert = "roots.pem";
            am_option_set_option(AMSIP_OPTION_TLS_SET_CERTIFICATES, tls_ctx);
            am_option_set_option(AMSIP_OPTION_TLS_CHECK_CERTIFICATE, 1);
            int i_tls_sip_instance = am_option_set_option(AMSIP_OPTION_SET_SIP_INSTANCE, "6b4d0d5e-d992-4b9f-b15d-43f9be3bfb67");

            am_option_set_password(Encoding.UTF8.GetBytes(""), Encoding.UTF8.GetBytes(ident), Encoding.UTF8.GetBytes(passw));

            bool echo_enable = true;
            bool echo_old_mode = false;
            API_am_option_enable_echo_canceller(echo_enable, echo_old_mode);

            SetupAudioCodecs();

            i = am_network_start(Encoding.UTF8.GetBytes("TLS"), 0);

            if (i < 0)
            {
                this.rid_status = "Failed to init SIP socket, Pls restart!";
                return i;
            }

            return 0;
        }

        public string API_get_sound_in(int i)
        {
            AM_SNDCARD m_sndcard = new()
            {
                card = i
            };

            if (API_am_option_find_in_sound_card(ref m_sndcard) >= 0)
            {
                return ConvertToUTF8(m_sndcard.name);
            }

            return "";
        }

        public List<string> API_get_sound_in()
        {
            List<string> stringData = new();
            for (int ising = 0; ising < 5; ising++)
            {
                AM_SNDCARD m_sndcard = new()
                {
                    card = ising
                };

                if (API_am_option_find_in_sound_card(ref m_sndcard) >= 0)
                {
                    stringData.Add(ConvertToUTF8(m_sndcard.name));
                }
            }

            return stringData;
        }

        public string API_get_sound_out(int i)
        {
            AM_SNDCARD m_sndcard = new()
            {
                card = i
            };

            if (API_am_option_find_out_sound_card(ref m_sndcard) >= 0)
            {
                return ConvertToUTF8(m_sndcard.name);
            }

            return "";
        }

        public List<string> API_get_sound_out()
        {
            List<string> stringData = new();
            for (int ising = 0; ising < 5; ising++)
            {
                AM_SNDCARD m_sndcard = new()
                {
                    card = ising
                };

                if (API_am_option_find_out_sound_card(ref m_sndcard) >= 0)
                {
                    stringData.Add(ConvertToUTF8(m_sndcard.name));
                }
            }

            return stringData;
        }

        public void API_am_option_set_volume_out_sound_card()
        {
        }

        /* C REGISTER
           to = From: field on register page: must be identical to username to register
           domain = the registrar ip adress or name
           proxy = the userproxy field in the code if neccessary (probably not)
          */
        public int API_am_register(Amsip ctx)
        {
            if (this.initialized == 0)
                return -1;

            string from = "";

            if (!(string.IsNullOrWhiteSpace(ident) || string.IsNullOrWhiteSpace(domain)))
            {
                from = "sip:" + ident + "@" + domain;
            }

            this.rid = am_register_start(Encoding.UTF8.GetBytes(from), Encoding.UTF8.GetBytes("sip:" + domain), Encoding.UTF8.GetBytes(proxy), 900);
            if (rid < 0)
            {
                this.rid_status = "cannot start registration";
                ctx.OnAmsipRegistrationStatusObj.Invoke(ident, 0, rid_status);
                return this.rid;
            }

            this.rid_status = "Registring...";
            ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
            return this.rid;
        }


        public int API_am_video_codec_attr_modify(int upload_bandwidth, int download_bandwidth)
        {
            if (this.initialized == 0)
                return -1;

            AM_VIDEO_CODEC_ATTR lattr = new()
            {
                ptime = 0,
                maxptime = 0,
                upload_bandwidth = upload_bandwidth,
                download_bandwidth = download_bandwidth,
                higher_bitrate = 0,
                initial_bitrate = 0,
                lower_bitrate = 0,
                enable_frameresize = 0,
                higher_framerate = 0,
                lower_framerate = 0
            };

            if ((am_video_codec_attr_modify(ref lattr)) < 0)
                return -1;

            return 0;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C SESSION STOP : function "hanging up"
           -> can probably be used *only* to hang up
           """""""""""""""""""""""""""""""""""""""""""""""""
           Parameters:

           cid: dialog ID
           did: dialog ID (if cancel or terminate dialog)
           sip_code: SIP_REQUEST_TIMEOUT

       """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_am_session_stop(Amsip ctx, SipCall call, int sip_code)
        {
            if (initialized == 0) return -1;
            int i = am_session_stop(call.cid, call.did, sip_code);
            if (i >= 0)
            {
                call.cid_code = 0;
                call.cid_status = "Call Terminated: BYE sent";
                call.state = CallState.Terminated;
                ctx.SipCallCollection.Remove(call);
                if (!ctx.SipTerminatedCallCollection.Contains(call))
                {
                    ctx.SipTerminatedCallCollection.Add(call);
                    ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                }
            }
            return i;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C SESSION ANSWER : answer an INCOMING session
           """""""""""""""""""""""""""""""""""""""""""""""""
           WARNING : If answering a call with
           a code different from "200" you must use
           the "am_session_answer" fonction which
           is described below

           cid: dialog ID
           tid: transaction ID
           code: SIP_OK
           send_date: 1

        """""""""""""""""""""""""""""""""""""""""""""""""" */

        public int API_am_session_answer(Amsip ctx, SipCall call)
        {
            if (initialized == 0) return -1;
            if (call.state < CallState.Active)
            {
                int i = am_session_answer(call.tid, call.did, 200, 1);
                if (i >= 0)
                {
                    call.state = CallState.Active;
                    return i;
                }
            }
            return -1;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C SESSION RTP DTMF : Send RTP DTMF
           """""""""""""""""""""""""""""""""""""""""""""""""

           cid: dialog ID
           dtmf: dtmf

        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_am_session_send_rtp_dtmf(Amsip ctx, SipCall call, char dtmf)
        {
            return am_session_send_rtp_dtmf(call.did, dtmf);
        }

        public int API_am_session_refer_out_of_call(string dest_to, string refer_to)
        {
            if (this.initialized == 0)
                return -1;

            string from = "";
            if (!(string.IsNullOrWhiteSpace(ident) || string.IsNullOrWhiteSpace(domain)))
            {
                from = "sip:" + ident + "@" + domain;
            }

            IntPtr arefer = new();

            if (am_subscription_build_initial_refer(Encoding.UTF8.GetBytes(from), Encoding.UTF8.GetBytes(dest_to), Encoding.UTF8.GetBytes("sip:" + domain), Encoding.UTF8.GetBytes(this.proxy), Encoding.UTF8.GetBytes(""), Encoding.UTF8.GetBytes(refer_to), Encoding.UTF8.GetBytes(from), ref arefer) != 0)
                return -1;

            am_message_set_header(arefer, Encoding.UTF8.GetBytes("Refer-Sub"), Encoding.UTF8.GetBytes("false"));
            am_message_set_header(arefer, Encoding.UTF8.GetBytes("Supported"), Encoding.UTF8.GetBytes("norefersub"));

            if (am_subscription_start_with_initial_request(arefer) != 0)
                return -1;

            return 0;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C2W SESSION REFER : Refer an OUTGOING session
           """""""""""""""""""""""""""""""""""""""""""""""""

           cid: dialog ID
           num2dial: Transfer To
           
           WARNING : This feature is considered as
           "experimental". Blind transfer is fine
           in all cases... REPLACES TRANSFER is also
           fine but no all the SIP server (especially media gateway
           are compatible. Before using it, make it extensively
           test first with YOUR SIP server provider
           
        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_am_session_refer(int adid, string refer_to)
        {
            int i;

            string from = "";
            if (!(string.IsNullOrWhiteSpace(ident) || string.IsNullOrWhiteSpace(domain)))
            {
                from = "sip:" + ident + "@" + domain;
            }

            i = am_session_refer(adid, Encoding.UTF8.GetBytes(refer_to), Encoding.UTF8.GetBytes(from));
            if (i >= 0)
                return i;

            return -1;
        }

        public int GetCallIndex(Amsip ctx, ulong idx)
        {
            foreach (SipCall call in ctx.SipCallCollection)
            {
                if (call.CallIdx == idx)
                {
                    return call.cid;
                }
            }
            return -1;
        }

        public int GetActiveDialog(Amsip ctx, int acid)
        {
            foreach (SipCall call in ctx.SipCallCollection)
            {
                if ((call.state == CallState.Active) && (acid == call.cid))
                    return call.did;
            }
            return -1;
        }


        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C SESSION GET REFERTO : this function is useful
           to get the "new destination" which is
           sent at the other party when a transfer is received.
           
           1 - send a REFER to A
           2 - B freezes automatically the connection
               with the other party
           3 - A sends back a NOTIFY to indicate the status (200 OK)
           4 - B can use this function to find the new destination.

           This can be used to automatically call the other party.

           NOTE : BE EXTREMELY CAREFUL : YOU ARE RESPONSIBLE
           TO CALL THIS FUNCTION *ONLY* WHEN THE
           "REFER" STATUS IS *200* -> NOT before...

           """"""""""""""""""""""""""""""""""""""""""""""""" */
        public String API_am_session_get_referto(int adid)
        {
            AM_STRING256 value = new()
            {
                uri = new byte[256]
            };

            int i = am_session_get_referto(adid, ref value, 256);
            if (i >= 0)
                return "<" + ConvertToUTF8(value.uri) + ">";
            return null;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C SESSION HOLD ON/OFF
           SESSION MUTE ON/OFF
           """""""""""""""""""""""""""""""""""""""""""""""""
           cid: dialog ID

        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_am_session_hold(Amsip ctx, SipCall call)
        {
            if (initialized == 0) return -1;
            int i;
            if (0 == (call.audio_isonhold))
            {
                i = am_session_hold(call.did, Encoding.UTF8.GetBytes(hold_file));
                if (i >= 0)
                {
                    call.audio_isonhold = 1;
                    return i;
                }
            }
            else if (1 == (call.audio_isonhold))
            {
                i = am_session_off_hold(call.did);
                if (i >= 0)
                {
                    call.audio_isonhold = 0;
                    return i;
                }
            }
            return -1;
        }

        public int API_am_session_mute(Amsip ctx, SipCall call)
        {
            if (initialized == 0) return -1;
            int i;
            if (0 == (call.audio_ismuted))
            {
                i = am_session_mute(call.did);
                if (i >= 0)
                {
                    call.audio_ismuted = 1;
                    return i;
                }
            }
            else if (1 == (call.audio_ismuted))
            {
                i = am_session_unmute(call.did);
                if (i >= 0)
                {
                    call.audio_ismuted = 0;
                    return i;
                }
            }
            return -1;
        }

        public string ConvertToUTF8(byte[] utf8text)
        {
            for (int idx = 0; idx < utf8text.Length; idx++)
            {
                if (utf8text[idx] == 0x00)
                {
                    return Encoding.UTF8.GetString(utf8text, 0, idx);
                }
            }
            return "";
        }

        public SipCall FindCall(Amsip ctx, int cid)
        {
            foreach (SipCall call in ctx.SipCallCollection)
            {
                if (call.cid == cid) return call;
            }
            return null;
        }

        public SipCall FindTerminatedCall(Amsip ctx, int cid)
        {
            foreach (SipCall call in ctx.SipTerminatedCallCollection)
            {
                if (call.cid == cid) return call;
            }
            return null;
        }

        /* C MAKE CALL 
            ***********/
        public int API_am_session_start(Amsip ctx, string sip_dest, int mode)
        {
            int i = -1;
            if (this.initialized == 0) return -1;
            if (ctx.SipCallCollection.Count > 3)
                return -1;

            string from = "";
            if (!(string.IsNullOrWhiteSpace(ident) || string.IsNullOrWhiteSpace(domain)))
            {
                from = "sip:" + ident + "@" + domain;
            }

            try
            {
                if (mode == 0)
                { // simple call
                    if ((!(string.IsNullOrWhiteSpace(domain))) && (!(string.IsNullOrWhiteSpace(proxy))))
                    {

                        i = am_session_start(
                            Encoding.UTF8.GetBytes(from),
                            Encoding.UTF8.GetBytes(sip_dest), Encoding.UTF8.GetBytes("sip:" + domain), Encoding.UTF8.GetBytes(proxy)
                        );
                    }
                }
            }
            catch (Exception er)
            {
                Message.Error("(AmsipApi:API_am_session_start)", er);
            }

            if (i < 0)
            {
                return i;
            }
            IncomingCallRinger.StartRingback_file();

            SipCall call = new SipCall
            {
                tid = 0,
                cid = i,
                did = 0,
                state = CallState.Unknow
            };
            if (GetCallIndex(ctx, 1) < 0)
            {
                call.CallIdx = 1;
            }
            else if (GetCallIndex(ctx, 2) < 0)
            {
                call.CallIdx = 2;
            }
            else if (GetCallIndex(ctx, 3) < 0)
            {
                call.CallIdx = 3;
            }
            else if (GetCallIndex(ctx, 4) < 0)
            {
                call.CallIdx = 4;
            }


            AM_NAMEADDR minfo = new();
            am_helper_get_nameaddr_info(Encoding.UTF8.GetBytes(sip_dest), ref minfo);
            byte empty = 0x00;
            if (!minfo.displayname[0].Equals(empty))
            {
                call.RemoteCallerName = ConvertToUTF8(minfo.displayname);
            }

            if (!minfo.username[0].Equals(empty))
            {
                call.RemoteCallerNumber = ConvertToUTF8(minfo.username);
            }

            ctx.SipCallCollection.Add(call);
            ctx.OnAmsipEventCallNewObj.Invoke(call);

            return i;
        }

        public int API_am_session_get_audio_bandwidth(int did, ref AM_BANDWIDTH_STATS audio_stats)
        {
            return am_session_get_audio_bandwidth(did, ref audio_stats);
        }

        public int API_am_session_get_video_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats)
        {
            return am_session_get_video_bandwidth(did, ref video_stats);
        }

        public int API_am_session_get_screensharing_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats)
        {
            return am_session_get_screensharing_bandwidth(did, ref video_stats);
        }

        public int API_am_session_get_dataevents_bandwidth(int did, ref AM_BANDWIDTH_STATS video_stats)
        {
            MST140Block T140Block = new()
            {
                size = 6,
                utf8_string = Marshal.AllocHGlobal(7)
            };

            Marshal.Copy(Encoding.UTF8.GetBytes("HELLO"), 0, T140Block.utf8_string, 5);
            Marshal.WriteByte(T140Block.utf8_string, 5, 0x00);
            am_session_send_dataevents(did, ref T140Block);
            Marshal.FreeHGlobal(T140Block.utf8_string);

            return am_session_get_dataevents_bandwidth(did, ref video_stats);
        }


        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C AM DETECT EVENTS

           This function must be called regularly
           to pop events from the SDK. calling
           "am_event_get" will pop events from the sdk
           queue.

           """""""""""""""""""""""""""""""""""""""""""""""""
           evt:      is the event structure.
                     All fields can be 0 or uninitialized.

           Case 1: "rid" is positive
           This can only happen for the C
           REGISTER module

           In that case, a request related to a
           registration context was received by the stack.
           - different request means different content.
           - different code meand different status

           Case 2: "cid > 0"
           This can happen in the following conditions:
           * A new INCOMING call or I’m doing a transfer
           * CANCEL received by a UAS
           * BYE received
           * HOLD received
           * OK received by a UAC for an OUTGOING call (=> call_cid!=0)
           * OK received TO BE validated by a UAS LATER! For an INCOMING invite (example changing destination)
           * Re-INVITE received
           ...

           Case 3: "sid > 0"
           This case can only happen out of call context
           PUBLISH or subscription
           ...

           Case 4: "nid >0"
           Out of dialog request received
           MESSAGE
           FETCH
           ...
           Case 5: NONE

        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_process_events(Amsip ctx)
        {
            if (this.initialized == 0) return -1;
            EXOSIP_EVENT evt = new();

            try
            {
                int rd = am_event_get(ref evt);
                if (rd == (-50))
                {
                    /* no more events */
                    return -1;
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        if (evt.rid > 0)
                        { /* registration */
                            API_process_events_rid(ctx, ref evt);
                        }
                        else if (evt.cid > 0)
                        { /* call */
                            API_process_events_cid(ctx, ref evt);
                        }
                        else if (evt.nid > 0)
                        {
                            API_process_events_nid(ctx, ref evt);
                        }
                        else if (evt.sid > 0)
                        {
                            API_process_events_sid(ctx, ref evt);
                        }
                        else
                        { /* event with no context */
                            API_process_events_no_id(ctx, ref evt);
                        }
                    }
                    finally
                    {
                        am_event_release(ref evt);
                    }
                });
            }
            catch (Exception er)
            {
                Message.Error("(AmsipApi:API_process_events)", er);
            }

            return 0;
        }

        /* that’s a API_am_register*/
        public int API_process_events_rid(Amsip ctx, ref EXOSIP_EVENT evt)
        {
            if (((evt.rid > 0) & (rid == -1)))
            {
                AM_MESSAGEINFO minfo = new();
                am_message_get_messageinfo(evt.response, ref minfo);
                if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_FAILURE)
                {
                    if (minfo.answer_code > 0)
                    {
                        this.rid_code = minfo.answer_code;
                        this.rid_status = "Failed: " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason);
                        Trace.TraceWarning("(AmsipApi::Event) Failed: " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason));
                        softphone.Tools.Inst.GetPopupMessage.Show("Problème Softphone", "Problème de connexion avec le service de softphone (" + minfo.answer_code.ToString() + ")", false);
                        ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                    }
                    else
                    {
                        this.rid_code = 0;
                        this.rid_status = "Failed: check your proxy?";
                        ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                    }
                }
                else if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_SUCCESS)
                {
                    this.rid = 0;
                    this.rid_code = 0;
                    this.rid_status = "Registration Deleted on server!";
                    ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                }
                return 0;
            }
            else if (evt.rid > 0)
            {
                AM_MESSAGEINFO minfo = new();
                am_message_get_messageinfo(evt.response, ref minfo);
                if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_FAILURE)
                {
                    if (minfo.answer_code > 0)
                    {
                        this.rid_code = minfo.answer_code;
                        this.rid_status = "Failed: " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason);
                        Trace.TraceWarning("(AmsipApi::Event) Failed: " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason));
                        ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                    }
                    else
                    {
                        this.rid_code = 0;
                        this.rid_status = "Failed: check your proxy?";
                        ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                    }
                }
                else if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_REGISTRATION_SUCCESS)
                {
                    rid_status = minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason) + " -> Registered.";
                    rid_code = 200;
                    Message.Debug("(AmsipApi::Event) Registered");
                    ctx.OnAmsipRegistrationStatusObj.Invoke(ident, rid_code, rid_status);
                }
                return 0;
            }
            return 0;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           API_process_events_sid
           """""""""""""""""""""""""""""""""""""""""""""""""
           SUBSCRIPTION messages

        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_process_events_sid(Amsip ctx, ref EXOSIP_EVENT evt)
        {
            if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_SUBSCRIPTION_NOTIFY)
            {
                /* Incoming NOTIFY */
                return 0;
            }
            else
            {
                return 0;
            }
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           API_process_events_nid
           Out of dialog SUBSCRIBE or REFER.
        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_process_events_nid(Amsip ctx, ref EXOSIP_EVENT evt)
        {
            int i;

            if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_IN_SUBSCRIPTION_NEW)
            {
                AM_MESSAGEINFO minfonb = new();
                am_message_get_messageinfo(evt.request, ref minfonb);
                if (minfonb.method == "REFER")
                {
                    AM_HEADER mheaderref = new()
                    {
                        index = 0
                    };
                    i = am_message_get_header(evt.request, Encoding.UTF8.GetBytes("refer-to"), ref mheaderref);
                    if (i < 0)
                    {
                        am_insubscription_answer(evt.tid, evt.did, 400);
                        return -1;
                    }

                    int t = API_am_session_start(ctx, ConvertToUTF8(mheaderref.header_value), 0);
                    if (t <= 0)
                    {
                        am_insubscription_answer(evt.tid, evt.did, 400);
                        return 0;
                    }
                    am_insubscription_answer(evt.tid, evt.did, 202);

                    IntPtr malloc_notify = new(0);
                    if (am_insubscription_build_notify(evt.did, 3, 1, ref malloc_notify) != 0)
                    {
                        return -1;
                    }

                    string body = "SIP/2.0 200 OK\r\n";
                    string body_type = "message/sipfrag;version=2.0";
                    am_message_set_body(malloc_notify, Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), body.Length);

                    if (am_insubscription_send_request(evt.did, malloc_notify) != 0)
                    {
                        return -1;
                    }

                    return 0;
                }
                else if (minfonb.method == "SUBSCRIBE")
                {
                    am_insubscription_answer(evt.tid, evt.did, 200);

                    IntPtr malloc_notify = new(0);
                    if (am_insubscription_build_notify(evt.did, 2, 1, ref malloc_notify) != 0)
                    { /* subscription_status(2=pending,3=success),subscription_reason(1=giveup,2=timeout) */
                        return -1;
                    }

                    string body = " <?xml version=\"1.0\" encoding=\"UTF-8\"?>\n <presence xmlns=\"urn:ietf:params:xml:ns:pidf\"\n       entity=\"sip:me@invalid\">\n       <tuple id=\"123aed325aec\">\n       <status>\n       <basic>open</basic>\n       </status>\n       <contact priority=\"0.8\">sip:me@invalid</contact>\n       <note>online</note>\n       </tuple>\n       </presence>";
                    string body_type = "application/pidf+xml";
                    am_message_set_body(malloc_notify, Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), body.Length);

                    am_insubscription_send_request(evt.did, malloc_notify);
                }
                else
                {
                    am_insubscription_answer(evt.tid, evt.did, 405);
                }
            }
            return 0;
        }

        /* that’s a API_am_session_start*/
        public int API_process_events_cid(Amsip ctx, ref EXOSIP_EVENT evt)
        {
            AM_MESSAGEINFO minfo = new();
            am_message_get_messageinfo(evt.response, ref minfo);


            SipCall call = FindCall(ctx, evt.cid);

            SipCall terminated_call = FindTerminatedCall(ctx, evt.cid);

            if (terminated_call != null)
            {
                if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_RELEASED))
                {

                    terminated_call.state = CallState.Terminated;
                    ctx.SipTerminatedCallCollection.Remove(terminated_call);
                    return 0;
                }
                return 0;
            }

            if ((call == null) && (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_INVITE))
            {
                call = new();
                call.tid = evt.tid;
                call.cid = evt.cid;
                call.did = evt.did;
                call.state = CallState.Unknow;

                if (GetCallIndex(ctx, 1) < 0)
                {
                    call.CallIdx = 1;
                }
                else if (GetCallIndex(ctx, 2) < 0)
                {
                    call.CallIdx = 2;
                }
                else if (GetCallIndex(ctx, 3) < 0)
                {
                    call.CallIdx = 3;
                }
                else if (GetCallIndex(ctx, 4) < 0)
                {
                    call.CallIdx = 4;
                }

                call.isIncomingCall = true;
                ctx.SipCallCollection.Add(call);

                am_session_reject_video(evt.did, 1);
                byte empty = 0x00;
                if (call.RemoteCallerName.Length <= 0)
                {
                    AM_HEADER mheader = new()
                    {
                        index = 0
                    };
                    if (am_message_get_header(evt.request, Encoding.UTF8.GetBytes("P-Asserted-Identity"), ref mheader) >= 0)
                    {
                        AM_NAMEADDR minfonew = new();

                        am_helper_get_nameaddr_info(mheader.header_value, ref minfonew);
                        if (!minfonew.displayname[0].Equals(empty))
                        {
                            call.RemoteCallerName = ConvertToUTF8(minfonew.displayname);
                        }
                        else if (!minfonew.username[0].Equals(empty))
                        {
                            call.RemoteCallerName = ConvertToUTF8(minfonew.username);
                        }
                        else
                        {
                            call.RemoteCallerName = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.language, "caller_anonymous");
                        }

                        if (!minfonew.username[0].Equals(empty))
                        {
                            call.RemoteCallerNumber = ConvertToUTF8(minfonew.username);
                        }
                        else
                        {
                            call.RemoteCallerNumber = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.language, "caller_anonymous");
                        }
                    }
                    else
                    {
                        AM_NAMEADDR minfonew = new();
                        am_helper_get_nameaddr_info(minfo.sip_from, ref minfonew);
                        if (!minfonew.displayname[0].Equals(empty))
                        {
                            call.RemoteCallerName = ConvertToUTF8(minfonew.displayname);
                        }
                        else if (!minfonew.username[0].Equals(empty))
                        {
                            call.RemoteCallerName = ConvertToUTF8(minfonew.username);
                        }
                        else
                        {
                            call.RemoteCallerName = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.language, "caller_anonymous");
                        }
                    }

                    WindowsApi.CallInfo info = new()
                    {
                        callId = call.CallIdx,
                        otherInfoNumber = call.RemoteCallerNumber,
                        otherInfoName = call.RemoteCallerName,
                        state = WindowsApi.CallInfo.State.RINGING,
                        myInfoIscaller = false,
                        otherInfoIscaller = true
                    };
                }
            }

            if (call == null)
                return 0;
            call.did = evt.did;

            if ((call.state <= CallState.Calling)
                && (
                    (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_NOANSWER)
                    || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_REDIRECTED)
                    || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_REQUESTFAILURE)
                    || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_GLOBALFAILURE)
                    || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_SERVERFAILURE))
                       )
            {

                if (((minfo.answer_code == 401) || (minfo.answer_code == 407) || (minfo.answer_code == 422)))
                {
                    call.cid_code = minfo.answer_code;
                    call.cid_status = minfo.answer_code.ToString() + ConvertToUTF8(minfo.reason);
                    call.state = CallState.Calling;
                    return 0;
                }
                else if (minfo.answer_code >= 300 && minfo.answer_code <= 399)
                {
                    //redirected
                    call.cid_code = minfo.answer_code;
                    call.cid_status = minfo.answer_code.ToString() + ConvertToUTF8(minfo.reason);
                    call.state = CallState.Calling;
                    return 0;
                }
                else
                {
                    if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_NOANSWER)
                    {
                        call.cid_code = minfo.answer_code;
                        call.cid_status = "Call Terminated: No answer -> check your proxy";
                        call.state = CallState.Terminated;
                        if (call.transfer_cid > 0)
                        {
                            string body = "SIP/2.0 408 Timeout\r\n";
                            string body_type = "message/sipfrag;version=2.0";
                            am_session_send_notify(call.transfer_did, Encoding.UTF8.GetBytes("terminated;reason=noresource"), Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), body.Length);
                            am_session_stop(call.transfer_cid, call.transfer_did, 486);
                        }
                    }
                    else
                    {
                        call.cid_code = minfo.answer_code;
                        call.cid_status = "Call Terminated: " + minfo.answer_code.ToString() + ConvertToUTF8(minfo.reason);
                        call.state = CallState.Terminated;
                        if (call.transfer_cid > 0)
                        {
                            string body = "SIP/2.0 " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason) + "\r\n";
                            string body_type = "message/sipfrag;version=2.0";
                            am_session_send_notify(call.transfer_did, Encoding.UTF8.GetBytes("terminated;reason=noresource"), Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), Encoding.UTF8.GetByteCount(body));
                        }
                    }

                    if (call.state == CallState.Terminated)
                    {
                        ctx.SipCallCollection.Remove(call);
                        ctx.SipTerminatedCallCollection.Add(call);
                        ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                    }
                    return 0;
                }
            }
            else if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_MESSAGE_REQUESTFAILURE)
                || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_MESSAGE_GLOBALFAILURE)
                || (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_MESSAGE_SERVERFAILURE))
            {
                return 0;
            }
            else if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_CLOSED))
            {
                if (call.state <= CallState.Active)
                {
                    call.cid_code = 0;
                    call.cid_status = "Call Terminated: BYE received";
                    call.state = CallState.Terminated;
                }
                ctx.SipCallCollection.Remove(call);
                ctx.SipTerminatedCallCollection.Add(call);
                ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                return 0;
            }
            else if (((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_RELEASED)))
            {
                ctx.SipCallCollection.Remove(call);
                ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                return 0;
            }
            else if (call.state <= CallState.Calling)
            {
                am_session_reject_video(evt.did, 1);
                byte empty = 0x00;
                if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_PROCEEDING | evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_RINGING))
                {
                    call.state = CallState.Calling;

                    if (call.RemoteCallerName.Length <= 0)
                    {
                        AM_HEADER mheader = new()
                        {
                            index = 0
                        };
                        if (am_message_get_header(evt.response, Encoding.UTF8.GetBytes("P-Asserted-Identity"), ref mheader) >= 0)
                        {
                            AM_NAMEADDR minfonew = new();
                            am_helper_get_nameaddr_info(mheader.header_value, ref minfonew);
                            if (!minfonew.displayname[0].Equals(empty))
                            {
                                call.RemoteCallerName = ConvertToUTF8(minfonew.displayname);
                            }
                            else if (!minfonew.username[0].Equals(empty))
                            {
                                call.RemoteCallerName = ConvertToUTF8(minfonew.username);
                            }
                            else
                            {
                                call.RemoteCallerName = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.language, "caller_anonymous");
                            }

                            if (!minfonew.username[0].Equals(empty))
                            {
                                call.RemoteCallerNumber = ConvertToUTF8(minfonew.username);
                            }
                            else
                            {
                                call.RemoteCallerNumber = softphone.Tools.Inst.GetStringDB(softphone.Tools.table.language, "caller_anonymous");
                            }
                        }
                    }

                    if ((minfo.answer_code > 0))
                    {
                        call.cid_code = minfo.answer_code;
                        call.cid_status = ConvertToUTF8(minfo.reason);

                        if ((call.transfer_cid > 0) && (minfo.answer_code > 100))
                        {
                            string body = "SIP/2.0 " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason) + "\r\n";
                            string body_type = "message/sipfrag;version=2.0";
                            am_session_send_notify(call.transfer_did, Encoding.UTF8.GetBytes("active;expires=180"), Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), Encoding.UTF8.GetByteCount(body));
                        }

                        ctx.OnAmsipEventCallInitial1xxAnswerReceivedObj.Invoke(call);
                        return 0;
                    }
                }
                else if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_ANSWERED))
                {

                    call.cid_code = minfo.answer_code;
                    call.cid_status = ConvertToUTF8(minfo.reason);
                    if (call.state < CallState.Active)
                    {
                        call.state = CallState.Active;
                        ctx.OnAmsipEventCallInitial2xxAnswerReceivedObj.Invoke(call);
                    }

                    if (call.transfer_cid > 0)
                    {
                        string body = "SIP/2.0 " + minfo.answer_code.ToString() + " " + ConvertToUTF8(minfo.reason) + "\r\n";
                        string body_type = "message/sipfrag;version=2.0";
                        am_session_send_notify(call.transfer_did, Encoding.UTF8.GetBytes("terminated;reason=noresource"), Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), Encoding.UTF8.GetByteCount(body));
                        call.transfer_cid = 0;
                        call.transfer_did = 0;
                    }
                    return 0;
                }
            }

            if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_INVITE))
            {

                int new_cid = am_session_find_by_replaces(evt.request);
                if (new_cid > 0)
                {
                    SipCall callnew = FindCall(ctx, new_cid);
                    if (callnew != null)
                        API_am_session_stop(ctx, callnew, 486);
                    call.state = CallState.Calling;
                    call.cid_status = "Call Replaced";
                    ctx.OnAmsipEventCallNewObj.Invoke(call);
                    API_am_session_answer(ctx, call);
                    return 0;

                }
                call.state = CallState.Calling;
                call.cid_code = 180;
                if (ctx.SipCallCollection.Count > 3)
                {
                    call.cid_status = "Call Rejected (Busy)";
                    call.state = CallState.Terminated;
                    am_session_answer(evt.tid, evt.did, 486, 0);
                    ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                    ctx.SipCallCollection.Remove(call);
                    ctx.SipTerminatedCallCollection.Add(call);
                    return 0;
                }
                else
                {
                    call.cid_status = "Call Ringing";
                    am_session_answer(evt.tid, evt.did, 180, 0); /* where S_RINGING=180 */
                    ctx.OnAmsipEventCallNewObj.Invoke(call);
                }
                return 0;
            }
            else if (call.state == CallState.Active)
            {
                if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_ACK)
                {
                    AM_MESSAGEINFO minfonew = new();
                    am_message_get_messageinfo(evt.request, ref minfonew);

                    if (!ConvertToUTF8(minfonew.sip_to).Contains("tag="))
                    {
                        ctx.OnAmsipEventCallInitial2xxAnswerSentObj.Invoke(call);
                    }
                    return 0;
                }
                else if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_REINVITE))
                {

                    return 0;
                }
            }

            /* INFO / INVITE/UPDATE /NOTIFY/bye received here: */
            if ((evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_CALL_MESSAGE_NEW))
            {
                AM_MESSAGEINFO minfonb = new();
                am_message_get_messageinfo(evt.request, ref minfonb);

                if (minfonb.method == "BYE")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                    call.cid_code = 0;
                    call.cid_status = "Call Terminated: BYE received";
                    call.state = CallState.Terminated;
                    ctx.SipCallCollection.Remove(call);
                    ctx.SipTerminatedCallCollection.Add(call);
                    ctx.OnAmsipEventCallRemoveObj.Invoke(call);
                }
                else if (minfonb.method == "PRACK")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "MESSAGE")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "UPDATE")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "INFO")
                {
                    AM_BODYINFO mbodyinfo = new();
                    am_message_get_bodyinfo(evt.request, 0, ref mbodyinfo);
                    string str_content_type;
                    str_content_type = ConvertToUTF8(mbodyinfo.content_type);
                    am_message_release_bodyinfo(ref mbodyinfo);
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "PING")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "REFER")
                {
                    AM_HEADER mheaderref = new()
                    {
                        index = 0
                    };
                    int i = am_message_get_header(evt.request, Encoding.UTF8.GetBytes("refer-to"), ref mheaderref);
                    if (i < 0)
                    {
                        am_session_answer_request(evt.tid, evt.did, 400);
                        return -1;
                    }

                    int cid = API_am_session_start(ctx, ConvertToUTF8(mheaderref.header_value), 0);
                    if (cid <= 0)
                    {
                        am_session_answer_request(evt.tid, evt.did, 400);
                        return 0;
                    }

                    am_session_answer_request(evt.tid, evt.did, 202);
                    SipCall sipcall = FindCall(ctx, cid);
                    sipcall.transfer_cid = evt.cid;
                    sipcall.transfer_did = evt.did;

                    {

                        string body = "SIP/2.0 100 Trying\r\n";
                        string body_type = "message/sipfrag;version=2.0";
                        am_session_send_notify(evt.did, Encoding.UTF8.GetBytes("active;expires=180"), Encoding.UTF8.GetBytes(body_type), Encoding.UTF8.GetBytes(body), body.Length);

                    }
                    API_am_session_stop(ctx, call, 486);
                    return 0;
                }
                else if (minfonb.method == "NOTIFY")
                {
                    if (call.refer_did < 0)
                    {
                        am_session_answer_request(evt.tid, evt.did, 489);
                        return 0;
                    }

                    am_session_answer_request(evt.tid, evt.did, 200);

                    AM_BODYINFO mbodyinfo = new();
                    if (am_message_get_bodyinfo(evt.request, 0, ref mbodyinfo) >= 0)
                    {
                        String the_body;
                        the_body = Marshal.PtrToStringAnsi(mbodyinfo.attachment);

                        if (the_body.Contains("SIP/2.0 2"))
                        { /* 2xx */
                            if (call.refer_did > 0)
                            {
                                am_session_stop(call.refer_cid, call.refer_did, 500);
                                call.refer_cid = 0;
                                call.refer_did = 0;
                            }
                            API_am_session_stop(ctx, call, 500);
                            call.cid_status = "Transfer terminated (" + the_body + ")";
                        }
                        else if (the_body.Contains("SIP/2.0 1"))
                        { /* 1xx */
                            call.cid_status = "Transfer pending (" + the_body + ")";
                        }
                        else
                        {
                            call.cid_status = "Transfer interupted (" + the_body + ")";
                        }
                        am_message_release_bodyinfo(ref mbodyinfo);
                    }
                    return 0;
                }
                else if (minfonb.method == "OPTIONS")
                {
                    am_session_answer_request(evt.tid, evt.did, 200);
                }
                else if (minfonb.method == "REGISTER")
                {
                    am_session_answer_request(evt.tid, evt.did, 405);
                }
                else if (minfonb.method == "FETCH")
                {
                    am_session_answer_request(evt.tid, evt.did, 405);
                }
                else
                {
                    am_session_answer_request(evt.tid, evt.did, 501); /* not implemented */
                }
                return 0;
            }
            return 0;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           API_process_events_no_id()
           """""""""""""""""""""""""""""""""""""""""""""""""
           other out of call request:
           MESSAGE
           FETCH
           ...

        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_process_events_no_id(Amsip ctx, ref EXOSIP_EVENT evt)
        {
            AM_MESSAGEINFO minfonew = new();
            int i;
            if (evt.type == (int)EXOSIP_EVENT_TYPE.EXOSIP_MESSAGE_NEW)
            {

                am_message_get_messageinfo(evt.request, ref minfonew);
                if (minfonew.method == "MESSAGE")
                {
                    am_message_answer(evt.tid, 200);
                }
                else if (minfonew.method == "PING")
                {
                    am_message_answer(evt.tid, 200);
                }
                else if (minfonew.method == "REFER")
                {
                    AM_HEADER mheaderref = new()
                    {
                        index = 0
                    };
                    i = am_message_get_header(evt.request, Encoding.UTF8.GetBytes("refer-to"), ref mheaderref);
                    if (i < 0)
                    {
                        am_message_answer(evt.tid, 400);
                        return -1;
                    }

                    if (API_am_session_start(ctx, ConvertToUTF8(mheaderref.header_value), 0) <= 0)
                    {
                        am_message_answer(evt.tid, 400);
                        return 0;
                    }

                    am_message_answer(evt.tid, 202);
                    return 0;
                }
                else if (minfonew.method == "OPTIONS")
                {
                    am_message_answer(evt.tid, 200);
                }
                else if (minfonew.method == "REGISTER")
                {
                    am_message_answer(evt.tid, 405);
                }
                else if (minfonew.method == "FETCH")
                {
                    am_message_answer(evt.tid, 405);
                }
                else if (minfonew.method == "UPDATE")
                {
                    am_message_answer(evt.tid, 405);
                }
                else if (minfonew.method == "INFO")
                {
                    am_message_answer(evt.tid, 405);
                }

                else
                {
                    am_message_answer(evt.tid, 501); /* not implemented */
                }
                return 0;
            }
            return 0;
        }

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           C AM_QUIT : end the SIP
           """""""""""""""""""""""""""""""""""""""""""""""""
        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public int API_am_quit()
        {
            if (this.initialized == 0) return -1;

            am_quit();

            ms_exit();
            this.initialized = 0;

            return 0;
        }

        /* C AUDIO CODEC CONFIGURATION :
           ############################# */

        /* """""""""""""""""""""""""""""""""""""""""""""""""
           This is suggested codec order :
           G729,OPUS,OPUS,PCMU,PCMA,G722,AMR,AMR-WB
        """""""""""""""""""""""""""""""""""""""""""""""""" */
        public struct AM_OPTION_AGC
        {
            public int enable;
            public int agc_level;
            public int max_gain;
        };

        public struct AM_OPTION_OC_PORT_RANGE
        {
            public int min_port;
            public int max_port;
        };

        public struct AM_OPTION_TSC_DESCRIPTION
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string tunnel_ip;
            public int tunnel_port;
            public int tunnel_redundancy;
            public int tunnel_lb;
            public int tunnel_log;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string tunnel_pcap;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string tunnel_transport;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string http_proxy_ip;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string http_proxy_username;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string http_proxy_password;
            public int http_proxy_port;
            public int buffering;
            public int max_connections;
            public int auth_disable;
            public int read_from_file;

            //openssl response
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string ca_file;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string cert_file;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string private_key_file;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16000)]
            public string cert;
            public int cert_len;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16000)]
            public string ca;
            public int ca_len;
            public int ca_count;
            public int cert_count;
            //openssl response
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3000)]
            public string private_key;
            public int private_key_len;
        };

        public struct AM_OPTION_VIDEO_SETUP
        {
            public int enabled;
            public int screen_width;
            public int screen_height;
            public int background_colorR;
            public int background_colorG;
            public int background_colorB;
            public int camera;
            public int prefered_input_width;
            public int prefered_input_height;
            public int video_display_mode;
            public int mode_callback_format;
            public int windows_handle;
            public int selfview_enabled;
            public int selfview_screen_width;
            public int selfview_screen_height;
            public int selfview_windows_handle;
        };

        public struct AM_OPTION_SCREENSHARING_SETUP
        {
            public float input_fps;
            public int screen_width;
            public int screen_height;
            public int background_colorR;
            public int background_colorG;
            public int background_colorB;
            public int video_display_mode;
            public int callback_format;
            public int windows_handle;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_TLS_CREDENTIAL
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string priv_key;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string priv_key_pw;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string cert;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string public_key_pinned;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_TLS_CTX
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string random_file;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string dh_param;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string root_ca_cert;
            public AM_TLS_CREDENTIAL client;
            public AM_TLS_CREDENTIAL server;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_HEADER
        {
            public int index;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] header_value;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct AM_BODYINFO
        {
            public int index;
            public int content_length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] content_type;
            public IntPtr attachment;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct EXOSIP_EVENT
        {
            public int type; /* event type */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] textinfo;
            public IntPtr external_reference;
            public IntPtr request;
            public IntPtr response;
            public IntPtr ack;
            public int tid;
            public int did;
            public int rid;
            public int cid;
            public int sid;
            public int nid;
            public int ss_status;
            public int ss_reason;
        };

        /* """""""""""""""""""""""""""""""""""""""""""""""""

           Codec configuration

           """""""""""""""""""""""""""""""""""""""""""""""""" */
        public void SetupAudioCodecs()
        {
            int i = -1;

            // l'index des codecs dans l'ordre
            int index = 0;

            AM_CODEC_INFO info = new AM_CODEC_INFO
            {
                enable = 0,
                name = "G729",
                payload = 18,
                freq = 8000,
                mode = 0,
                vbr = 0,
                cng = 0,
                vad = 0,
                dtx = 0
            };

            while (index < 10)
            {
                i = am_codec_info_modify(ref info, index);
                index++;
            }
            index = 0;
            int video_payload = 0x61;

            StringCollection codecList = new StringCollection();
            codecList.AddRange(this.codecs);

            foreach (String selectedCodec in codecList)
            {
                info = new AM_CODEC_INFO
                {
                    enable = 1,
                    freq = 8000,
                    mode = 0,
                    vbr = 0,
                    cng = 0,
                    vad = 0,
                    dtx = 0
                };

                if (video_payload == 101)
                {
                    video_payload = video_payload + 1;
                }

                if (string.Compare(selectedCodec, "G729") == 0)
                {
                    info.name = "G729";
                    info.payload = 18;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (string.Compare(selectedCodec, "OPUS_64") == 0)
                {
                    info.name = "OPUS";
                    info.payload = video_payload;
                    info.freq = 48000;
                    info.mode = 0x100;
                    info.dtx = 1;
                    info.vbr = 1;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G722_64") == 0)
                {
                    info.name = "G722";
                    info.payload = 9;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (string.Compare(selectedCodec, "SPEEX/16000") == 0)
                {
                    info.name = "SPEEX";
                    info.payload = video_payload;
                    info.freq = 16000;
                    info.vbr = 1;
                    info.cng = 1;
                    info.mode = 4;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "SPEEX/8000") == 0)
                {
                    info.name = "SPEEX";
                    info.payload = video_payload;
                    info.freq = 8000;
                    info.vbr = 1;
                    info.cng = 1;
                    info.mode = 4;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "GSM") == 0)
                {
                    info.name = "GSM";
                    info.payload = 3;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (string.Compare(selectedCodec, "iLBC") == 0)
                {
                    info.name = "iLBC";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "SILK/16000") == 0)
                {
                    info.name = "SILK";
                    info.payload = video_payload;
                    info.freq = 16000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "SILK/8000") == 0)
                {
                    info.name = "SILK";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "iSAC") == 0)
                {
                    info.name = "iSAC";
                    info.payload = video_payload;
                    info.freq = 16000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G726-40") == 0)
                {
                    info.name = "G726-40";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G726-32") == 0)
                {
                    info.name = "G726-32";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G726-24") == 0)
                {
                    info.name = "G726-24";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G726-16") == 0)
                {
                    info.name = "G726-16";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "G723") == 0)
                {
                    info.name = "G723";
                    info.payload = 4;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (string.Compare(selectedCodec, "AMR") == 0)
                {
                    info.name = "AMR";
                    info.payload = video_payload;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "AMR-WB") == 0)
                {
                    info.name = "AMR-WB";
                    info.payload = video_payload;
                    info.freq = 16000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "mpeg4-generic/16000") == 0)
                {
                    info.name = "mpeg4-generic";
                    info.payload = video_payload;
                    info.freq = 16000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "mpeg4-generic/32000") == 0)
                {
                    info.name = "mpeg4-generic";
                    info.payload = video_payload;
                    info.freq = 32000;
                    i = am_codec_info_modify(ref info, index);
                    if (i >= 0)
                    {
                        video_payload++;
                    }
                }

                if (string.Compare(selectedCodec, "PCMU") == 0)
                {
                    info.name = "PCMU";
                    info.payload = 0;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (string.Compare(selectedCodec, "PCMA") == 0)
                {
                    info.name = "PCMA";
                    info.payload = 8;
                    info.freq = 8000;
                    i = am_codec_info_modify(ref info, index);
                }

                if (i >= 0)
                {
                    index++;
                }
            }
        }

        private enum EXOSIP_EVENT_TYPE
        {
            EXOSIP_REGISTRATION_SUCCESS = 0,
            EXOSIP_REGISTRATION_FAILURE = 1,
            EXOSIP_CALL_INVITE = 2,
            EXOSIP_CALL_REINVITE = 3,
            EXOSIP_CALL_NOANSWER = 4,
            EXOSIP_CALL_PROCEEDING = 5,
            EXOSIP_CALL_RINGING = 6,
            EXOSIP_CALL_ANSWERED = 7,
            EXOSIP_CALL_REDIRECTED = 8,
            EXOSIP_CALL_REQUESTFAILURE = 9,
            EXOSIP_CALL_SERVERFAILURE = 10,
            EXOSIP_CALL_GLOBALFAILURE = 11,
            EXOSIP_CALL_ACK = 12,
            EXOSIP_CALL_CANCELLED = 13,
            EXOSIP_CALL_MESSAGE_NEW = 14,
            EXOSIP_CALL_MESSAGE_PROCEEDING = 15,
            EXOSIP_CALL_MESSAGE_ANSWERED = 16,
            EXOSIP_CALL_MESSAGE_REDIRECTED = 17,
            EXOSIP_CALL_MESSAGE_REQUESTFAILURE = 18,
            EXOSIP_CALL_MESSAGE_SERVERFAILURE = 19,
            EXOSIP_CALL_MESSAGE_GLOBALFAILURE = 20,
            EXOSIP_CALL_CLOSED = 21,
            EXOSIP_CALL_RELEASED = 22,
            EXOSIP_MESSAGE_NEW = 23,
            EXOSIP_SUBSCRIPTION_NOTIFY = 37,
            EXOSIP_IN_SUBSCRIPTION_NEW = 38
        };

        private delegate void on_wakelock_cb(int state);
        private delegate void on_new_image_cb(
            int conf_id,
            int pin,
            int width,
            int height,
            int format,
            int size,
            IntPtr pixel);
    };
}
