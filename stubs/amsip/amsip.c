/* Stand-in for the amsip SIP/RTP SDK (amsip.dll), which can't be had here. It exports the entry points that the
 * softphone's AmsipApi.cs calls, with the struct layouts AmsipApi declares. It is the softphone's SIP device on the
 * platform stand-in: it registers with the proxy given to am_register_start, and its sessions, both ways, go through
 * the platform, in plain text datagrams on loopback UDP (README); what comes back is handed out by am_event_get.
 * No RTP: no sound goes anywhere. Its sound cards are the machine's audio endpoints on Windows, two named cards
 * elsewhere. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <stdarg.h>

#ifdef _WIN32
#include <winsock2.h>
#include <ws2tcpip.h>
#include <windows.h>
#define COBJMACROS
#include <initguid.h>
#include <mmdeviceapi.h>
#include <functiondiscoverykeys_devpkey.h>
#ifdef _MSC_VER
#pragma comment(lib, "ws2_32.lib")
#pragma comment(lib, "ole32.lib")
#endif
#define AM_API __declspec(dllexport)
typedef SOCKET am_socket;
#define NO_SOCKET INVALID_SOCKET
static void sock_close(am_socket s) { closesocket(s); }
static int sock_nonblock(am_socket s) { u_long on = 1; return ioctlsocket(s, FIONBIO, &on); }
/* A datagram sent to a closed port comes back as a reset on the next receive. */
static int sock_reset(void) { return WSAGetLastError() == WSAECONNRESET; }
static SRWLOCK am_mutex = SRWLOCK_INIT;
static void am_lock(void) { AcquireSRWLockExclusive(&am_mutex); }
static void am_unlock(void) { ReleaseSRWLockExclusive(&am_mutex); }
static long long am_now_ms(void) { return (long long)GetTickCount64(); }
#else
#include <pthread.h>
#include <time.h>
#include <fcntl.h>
#include <unistd.h>
#include <netdb.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <sys/socket.h>
#define AM_API __attribute__((visibility("default")))
typedef int am_socket;
#define NO_SOCKET (-1)
static void sock_close(am_socket s) { close(s); }
static int sock_nonblock(am_socket s) { return fcntl(s, F_SETFL, fcntl(s, F_GETFL, 0) | O_NONBLOCK); }
static int sock_reset(void) { return 0; }
static pthread_mutex_t am_mutex = PTHREAD_MUTEX_INITIALIZER;
static void am_lock(void) { pthread_mutex_lock(&am_mutex); }
static void am_unlock(void) { pthread_mutex_unlock(&am_mutex); }
static long long am_now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}
#endif

/* Event types, as AmsipApi's EXOSIP_EVENT_TYPE numbers them. */
enum { REGISTRATION_SUCCESS = 0, REGISTRATION_FAILURE = 1, CALL_INVITE = 2, CALL_PROCEEDING = 5, CALL_RINGING = 6, CALL_ANSWERED = 7, CALL_CLOSED = 21, CALL_RELEASED = 22 };

/* The structures AmsipApi declares (LayoutKind.Sequential). */
typedef struct { int type; char textinfo[256]; void *external_reference; void *request; void *response; void *ack;
                 int tid, did, rid, cid, sid, nid, ss_status, ss_reason; } EXOSIP_EVENT;
typedef struct { int card; char name[256]; int capabilities; char driver_type[256]; } AM_SNDCARD;
typedef struct { int card; char name[256]; } AM_CAMERA;
typedef struct { int answer_code; char method[128]; char reason[1024]; char target[1024]; char sip_from[1024];
                 char sip_to[1024]; char sip_contact[1024]; char sip_call_id[1024]; } AM_MESSAGEINFO;
typedef struct { int index; char header_value[1024]; } AM_HEADER;
typedef struct { int index; int content_length; char content_type[1024]; void *attachment; } AM_BODYINFO;
typedef struct { char scheme[1024]; char displayname[1024]; char username[1024]; char host[1024]; char port[1024]; } AM_NAMEADDR;
typedef struct { char uri[256]; } AM_STRING256;
typedef struct { float upload_rate, download_rate; int incoming_received, incoming_expected, incoming_packetloss,
                 incoming_outoftime, incoming_notplayed, incoming_discarded, outgoing_sent; float incoming_average_jitter,
                 rtcp_upload_rate, rtcp_download_rate, rtp_upload_rate, rtp_download_rate, other_upload_rate,
                 other_download_rate, bad_downlnoad_rate; int reserved1, reserved2, reserved3, reserved4; } AM_BANDWIDTH_STATS;
typedef struct { int ptime, maxptime, bandwidth, higher_bitrate, initial_bitrate, lower_bitrate; } AM_CODEC_ATTR;
typedef struct { int enable; char name[64]; int payload, freq, mode, vbr, cng, vad, dtx; } AM_CODEC_INFO;
typedef struct { int ptime, maxptime, upload_bandwidth, download_bandwidth, higher_bitrate, initial_bitrate,
                 lower_bitrate, enable_frameresize, higher_framerate, lower_framerate; } AM_VIDEO_CODEC_ATTR;
typedef struct { int size; char *utf8_string; } MST140Block;

#define MAX_HEADERS 8
#define MAX_SESSIONS 8
#define MAX_EVENTS 64
#define MAX_CODECS 32
#define MAX_CARDS 8

/* A SIP message as the engine keeps it: its first line, its headers and its body. */
typedef struct {
    AM_MESSAGEINFO info;
    int nheaders;
    char header_name[MAX_HEADERS][64];
    char header_value[MAX_HEADERS][1024];
    char content_type[1024];
    char *body;
} am_message;

/* A session and its call-id with the platform: call-<cid> when it was placed here, the platform's own otherwise. */
typedef struct { int used, cid, did, onhold, muted; char callid[64], from[1024], to[1024], referto[256]; } am_session;

static int initialized, network_started, next_id = 1, registration;
static char username[256], password[256], identity[1024];
static am_socket sock = NO_SOCKET;
static struct sockaddr_storage proxy_addr;
static socklen_t proxy_len;
static long long register_due;
static am_session sessions[MAX_SESSIONS];
static EXOSIP_EVENT events[MAX_EVENTS];
static int nevents;
static AM_CODEC_INFO codecs[MAX_CODECS];
static int selected_in, selected_out;
enum { WAY_OUT = 0, WAY_IN = 1 }; /* as Windows' eRender and eCapture */

AM_API int am_helper_get_nameaddr_info(const char *nameaddr, AM_NAMEADDR *out);

static void copy(char *dst, const char *src, size_t size)
{
    strncpy(dst, src ? src : "", size - 1);
    dst[size - 1] = 0;
}

static am_message *message_new(int code, const char *method, const char *reason)
{
    am_message *m = calloc(1, sizeof(am_message));
    if (!m) return NULL;
    m->info.answer_code = code;
    copy(m->info.method, method, sizeof m->info.method);
    copy(m->info.reason, reason, sizeof m->info.reason);
    return m;
}

static void message_free(am_message *m)
{
    if (!m) return;
    free(m->body);
    free(m);
}

static int message_set_header(am_message *m, const char *name, const char *value)
{
    if (!m || !name || m->nheaders >= MAX_HEADERS) return -1;
    copy(m->header_name[m->nheaders], name, sizeof m->header_name[0]);
    copy(m->header_value[m->nheaders], value, sizeof m->header_value[0]);
    m->nheaders++;
    return 0;
}

static am_session *find_session(int cid, int did)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (sessions[i].used && ((cid > 0 && sessions[i].cid == cid) || (did > 0 && sessions[i].did == did))) return &sessions[i];
    return NULL;
}

static void queue_event(int type, int rid, int cid, int did, am_message *request, am_message *response)
{
    if (nevents >= MAX_EVENTS) {
        message_free(request);
        message_free(response);
        return;
    }
    EXOSIP_EVENT *e = &events[nevents++];
    memset(e, 0, sizeof *e);
    e->type = type;
    e->rid = rid;
    e->cid = cid;
    e->did = did;
    e->tid = next_id++;
    e->request = request;
    e->response = response;
}

/* A response of the far end in a session: the session's own data, with the far end's identity. */
static am_message *session_response(am_session *s, int code, const char *far_end)
{
    am_message *m = message_new(code, "INVITE", code == 100 ? "Trying" : code < 200 ? "Ringing" : code < 300 ? "OK" : "Failed");
    if (!m) return NULL;
    copy(m->info.sip_from, s->from, sizeof m->info.sip_from);
    copy(m->info.sip_to, s->to, sizeof m->info.sip_to);
    if (code > 100) strncat(m->info.sip_to, ";tag=stand-in", sizeof m->info.sip_to - strlen(m->info.sip_to) - 1);
    copy(m->info.sip_contact, s->to, sizeof m->info.sip_contact);
    copy(m->info.target, s->to, sizeof m->info.target);
    copy(m->info.sip_call_id, s->callid, sizeof m->info.sip_call_id);
    message_set_header(m, "P-Asserted-Identity", far_end);
    return m;
}

static void drop_events(int cid)
{
    int kept = 0;
    for (int i = 0; i < nevents; i++) {
        if (events[i].cid == cid) {
            message_free(events[i].request);
            message_free(events[i].response);
        } else {
            events[kept++] = events[i];
        }
    }
    nevents = kept;
}

static void clear_all(void)
{
    for (int i = 0; i < nevents; i++) {
        message_free(events[i].request);
        message_free(events[i].response);
    }
    nevents = 0;
    memset(sessions, 0, sizeof sessions);
    network_started = 0;
    if (sock != NO_SOCKET) sock_close(sock);
    sock = NO_SOCKET;
    proxy_len = 0;
    registration = 0;
}

/* One message to the platform: "VERB id [argument]". */
static void send_platform(const char *format, ...)
{
    char text[1024];
    va_list args;
    va_start(args, format);
    int n = vsnprintf(text, sizeof text, format, args);
    va_end(args);
    if (sock != NO_SOCKET && proxy_len > 0 && n > 0) sendto(sock, text, n < (int)sizeof text ? n : (int)sizeof text - 1, 0, (struct sockaddr *)&proxy_addr, proxy_len);
}

static am_session *new_session(void)
{
    for (int i = 0; i < MAX_SESSIONS; i++) {
        if (sessions[i].used) continue;
        memset(&sessions[i], 0, sizeof sessions[i]);
        sessions[i].used = 1;
        sessions[i].cid = next_id++;
        sessions[i].did = next_id++;
        return &sessions[i];
    }
    return NULL;
}

static am_session *find_callid(const char *callid)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (sessions[i].used && !strcmp(sessions[i].callid, callid)) return &sessions[i];
    return NULL;
}

/* The session ends: closed, then released. */
static void session_closed(am_session *s)
{
    drop_events(s->cid);
    queue_event(CALL_CLOSED, 0, s->cid, s->did, message_new(0, "BYE", ""), NULL);
    queue_event(CALL_RELEASED, 0, s->cid, s->did, NULL, NULL);
    s->used = 0;
}

/* One message of the platform, "VERB id code [text]": the answer to the registration, a call coming in, a response
 * to a session placed here, or the end of a session. */
static void platform_message(char *text)
{
    char verb[16] = "", callid[64] = "";
    int code = 0, offset = (int)strlen(text);
    if (sscanf(text, "%15s %63s %d %n", verb, callid, &code, &offset) < 3) return;
    const char *rest = text + offset;
    am_session *s = find_callid(callid);
    if (!strcmp(verb, "REGISTER")) {
        am_message *answer = message_new(code, "REGISTER", rest);
        if (answer) copy(answer->info.sip_from, identity, sizeof answer->info.sip_from), copy(answer->info.sip_to, identity, sizeof answer->info.sip_to);
        queue_event(code == 200 ? REGISTRATION_SUCCESS : REGISTRATION_FAILURE, registration, 0, 0, NULL, answer);
    } else if (!strcmp(verb, "INVITE") && !s && (s = new_session())) {
        copy(s->callid, callid, sizeof s->callid);
        copy(s->from, rest, sizeof s->from);
        copy(s->to, identity, sizeof s->to);
        am_message *invite = message_new(0, "INVITE", "");
        if (invite) {
            copy(invite->info.sip_from, rest, sizeof invite->info.sip_from);
            copy(invite->info.sip_to, identity, sizeof invite->info.sip_to);
            copy(invite->info.sip_call_id, callid, sizeof invite->info.sip_call_id);
            message_set_header(invite, "P-Asserted-Identity", rest);
        }
        queue_event(CALL_INVITE, 0, s->cid, s->did, invite, NULL);
    } else if (!strcmp(verb, "INVITE") && !s) {
        send_platform("BYE %s", callid); /* busy */
    } else if (!strcmp(verb, "RESPONSE") && s) {
        queue_event(code == 100 ? CALL_PROCEEDING : code < 200 ? CALL_RINGING : CALL_ANSWERED, 0, s->cid, s->did, NULL, session_response(s, code, rest));
    } else if (!strcmp(verb, "BYE") && s) {
        session_closed(s);
    }
}

static void receive_platform(void)
{
    char text[2048];
    while (sock != NO_SOCKET) {
        int n = (int)recvfrom(sock, text, sizeof text - 1, 0, NULL, NULL);
        if (n < 0 && sock_reset()) continue;
        if (n < 0) return;
        text[n] = 0;
        platform_message(text);
    }
}

/* ---- init, options, network ---- */

AM_API int am_init(const char *name, int debug_level)
{
    (void)name, (void)debug_level;
    am_lock();
    clear_all();
    initialized = 1;
    am_unlock();
    return 0;
}

AM_API int am_reset(const char *name, int debug_level) { return am_init(name, debug_level); }

AM_API int am_quit(void)
{
    am_lock();
    send_platform("UNREGISTER %s", username);
    clear_all();
    initialized = 0;
    am_unlock();
    return 0;
}

AM_API int am_option_load_plugins(const char *path) { return path && *path ? 0 : -1; }
AM_API int am_option_set_option(int option, const void *value) { (void)option; return initialized && value ? 0 : -1; }
AM_API int am_option_conference_set_audio_option(int conf_id, int option, const void *value) { (void)option; return initialized && conf_id == 0 && value ? 0 : -1; }
AM_API int am_option_conference_set_video_option(int conf_id, int option, const void *value) { (void)option; return initialized && conf_id == 0 && value ? 0 : -1; }

AM_API int am_option_set_password(const char *realm, const char *user, const char *passwd)
{
    (void)realm;
    if (!user || !passwd) return -1;
    am_lock();
    copy(username, user, sizeof username);
    copy(password, passwd, sizeof password);
    am_unlock();
    return 0;
}

/* Whatever the transport asked, the platform stand-in is reached in plain UDP, from a loopback port of our own. */
AM_API int am_network_start(const char *transport, int maxfd)
{
    (void)maxfd;
    if (!initialized || !transport || (strcmp(transport, "UDP") && strcmp(transport, "TCP") && strcmp(transport, "TLS"))) return -1;
#ifdef _WIN32
    WSADATA wsa;
    if (WSAStartup(MAKEWORD(2, 2), &wsa)) return -1;
#endif
    struct sockaddr_in local;
    memset(&local, 0, sizeof local);
    local.sin_family = AF_INET;
    local.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    am_lock();
    if (sock == NO_SOCKET) sock = socket(AF_INET, SOCK_DGRAM, 0);
    int rc = sock != NO_SOCKET && !bind(sock, (struct sockaddr *)&local, sizeof local) && !sock_nonblock(sock) ? 0 : -1;
    network_started = rc == 0;
    am_unlock();
    return rc;
}

AM_API int am_codec_attr_modify(AM_CODEC_ATTR *attr) { return attr && attr->ptime >= 0 ? 0 : -1; }
AM_API int am_video_codec_attr_modify(AM_VIDEO_CODEC_ATTR *attr) { return attr && attr->upload_bandwidth >= 0 && attr->download_bandwidth >= 0 ? 0 : -1; }

AM_API int am_codec_info_modify(AM_CODEC_INFO *info, int index)
{
    if (!info || index < 0 || index >= MAX_CODECS) return -1;
    codecs[index] = *info;
    return 0;
}

/* ---- sound cards ---- */

#ifdef _WIN32
/* MMDeviceEnumerator and IMMDeviceEnumerator, as Windows documents them. */
static const GUID clsid_enumerator = { 0xBCDE0395, 0xE52F, 0x467C, { 0x8E, 0x3D, 0xC4, 0x57, 0x92, 0x91, 0x69, 0x2E } };
static const GUID iid_enumerator = { 0xA95664D2, 0x9614, 0x4F35, { 0xA7, 0x46, 0xDE, 0x8D, 0xB6, 0x36, 0x17, 0xE6 } };

/* The machine's active audio endpoints one way, by their friendly names in UTF-8. */
static int list_cards(int way, char names[][256], int max)
{
    IMMDeviceEnumerator *enumerator = NULL;
    IMMDeviceCollection *devices = NULL;
    UINT count = 0;
    int n = 0;
    HRESULT com = CoInitializeEx(NULL, COINIT_MULTITHREADED);
    if (SUCCEEDED(CoCreateInstance(&clsid_enumerator, NULL, CLSCTX_ALL, &iid_enumerator, (void **)&enumerator))
        && SUCCEEDED(IMMDeviceEnumerator_EnumAudioEndpoints(enumerator, (EDataFlow)way, DEVICE_STATE_ACTIVE, &devices))
        && SUCCEEDED(IMMDeviceCollection_GetCount(devices, &count))) {
        for (UINT i = 0; i < count && n < max; i++) {
            IMMDevice *device = NULL;
            IPropertyStore *store = NULL;
            PROPVARIANT name;
            PropVariantInit(&name);
            if (SUCCEEDED(IMMDeviceCollection_Item(devices, i, &device)) && SUCCEEDED(IMMDevice_OpenPropertyStore(device, STGM_READ, &store))
                && SUCCEEDED(IPropertyStore_GetValue(store, &PKEY_Device_FriendlyName, &name)) && name.vt == VT_LPWSTR
                && WideCharToMultiByte(CP_UTF8, 0, name.pwszVal, -1, names[n], 256, NULL, NULL) > 0)
                n++;
            PropVariantClear(&name);
            if (store) IPropertyStore_Release(store);
            if (device) IMMDevice_Release(device);
        }
    }
    if (devices) IMMDeviceCollection_Release(devices);
    if (enumerator) IMMDeviceEnumerator_Release(enumerator);
    if (SUCCEEDED(com)) CoUninitialize();
    return n;
}
#else
/* Two named cards, both ways. */
static int list_cards(int way, char names[][256], int max)
{
    (void)way;
    static const char *const cards[2] = { "Haut-parleurs / Microphone (Realtek Audio)", "Casque (USB Audio)" };
    int n = 0;
    for (; n < 2 && n < max; n++) copy(names[n], cards[n], 256);
    return n;
}
#endif

/* Card -1 is the default one: the card selected last. */
static int find_card(AM_SNDCARD *card, int selected, int way)
{
    char names[MAX_CARDS][256];
    if (!initialized || !card) return -1;
    int count = list_cards(way, names, MAX_CARDS);
    if (card->card == -1) card->card = selected;
    if (card->card < 0 || card->card >= count) return -1;
    copy(card->name, names[card->card], sizeof card->name);
    copy(card->driver_type, "WASAPI", sizeof card->driver_type);
    card->capabilities = 3;
    return 0;
}

static int select_card(int index, int *selected, int way)
{
    char names[MAX_CARDS][256];
    if (index < 0 || index >= list_cards(way, names, MAX_CARDS)) return -1;
    *selected = index;
    return 0;
}

AM_API int am_option_find_in_sound_card(AM_SNDCARD *card) { return find_card(card, selected_in, WAY_IN); }
AM_API int am_option_find_out_sound_card(AM_SNDCARD *card) { return find_card(card, selected_out, WAY_OUT); }
AM_API int am_option_find_camera(AM_CAMERA *camera) { (void)camera; return -1; }
AM_API int am_option_select_in_sound_card(int index) { return select_card(index, &selected_in, WAY_IN); }
AM_API int am_option_select_out_sound_card(int index) { return select_card(index, &selected_out, WAY_OUT); }

/* ---- registration ---- */

/* The proxy, [<]sip:host[:port][>], becomes the platform's address; the account is the one given to am_option_set_password. */
AM_API int am_register_start(const char *from, const char *to, const char *proxy, int expire_seconds)
{
    if (!from || !*from || !to || !*to || !proxy || expire_seconds <= 0) return -1;
    char host[256] = "", port[16] = "5060";
    const char *start = strchr(proxy, ':');
    if (sscanf(start ? start + 1 : proxy, "%255[^:>;]:%15[0-9]", host, port) < 1) return -1;
    struct addrinfo hints, *found = NULL;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_DGRAM;
    if (getaddrinfo(host, port, &hints, &found) || !found) return -1;
    am_lock();
    int rid = -1;
    if (initialized && network_started) {
        memcpy(&proxy_addr, found->ai_addr, found->ai_addrlen);
        proxy_len = (socklen_t)found->ai_addrlen;
        copy(identity, from, sizeof identity);
        registration = rid = next_id++;
        register_due = am_now_ms();
    }
    am_unlock();
    freeaddrinfo(found);
    return rid;
}

/* ---- sessions ---- */

/* A session placed here: the platform routes it to the number that "to" names. */
AM_API int am_session_start(const char *from, const char *to, const char *proxy, const char *route)
{
    (void)proxy, (void)route;
    AM_NAMEADDR callee;
    if (!to || am_helper_get_nameaddr_info(to, &callee) < 0 || !callee.username[0]) return -1;
    am_lock();
    am_session *s = initialized && network_started && proxy_len > 0 ? new_session() : NULL;
    int cid = s ? s->cid : -1;
    if (s) {
        snprintf(s->callid, sizeof s->callid, "call-%d", s->cid);
        copy(s->from, from, sizeof s->from);
        copy(s->to, to, sizeof s->to);
        send_platform("INVITE %s %s", s->callid, callee.username);
    }
    am_unlock();
    return cid;
}

/* Runs body on the session s of cid or did, under the lock; rc is -1 when there is none. */
#define WITH_SESSION(cid, did, body)         \
    do {                                     \
        am_lock();                           \
        am_session *s = find_session(cid, did); \
        int rc = s ? 0 : -1;                 \
        if (s) { body; }                     \
        am_unlock();                         \
        return rc;                           \
    } while (0)

/* An incoming session: 1xx tells nothing more, 2xx answers it, and a refusal ends it. */
AM_API int am_session_answer(int tid, int did, int code, int send_date)
{
    (void)tid, (void)send_date;
    WITH_SESSION(0, did, {
        rc = code >= 100 && code < 700 ? 0 : -1;
        if (code >= 200 && code < 300) send_platform("ANSWER %s", s->callid);
        if (code >= 300 && code < 700) {
            send_platform("BYE %s", s->callid);
            s->used = 0;
        }
    });
}

AM_API int am_session_stop(int cid, int did, int sip_code)
{
    (void)sip_code;
    WITH_SESSION(cid, did, {
        send_platform("BYE %s", s->callid);
        session_closed(s);
    });
}

AM_API int am_session_hold(int did, const char *hold_file) { (void)hold_file; WITH_SESSION(0, did, rc = s->onhold ? -1 : 0; if (!rc) send_platform("HOLD %s", s->callid); s->onhold = 1); }
AM_API int am_session_off_hold(int did) { WITH_SESSION(0, did, rc = s->onhold ? 0 : -1; if (!rc) send_platform("RETRIEVE %s", s->callid); s->onhold = 0); }
AM_API int am_session_mute(int did) { WITH_SESSION(0, did, rc = s->muted ? -1 : 0; s->muted = 1); }
AM_API int am_session_unmute(int did) { WITH_SESSION(0, did, rc = s->muted ? 0 : -1; s->muted = 0); }
AM_API int am_session_send_rtp_dtmf(int did, char dtmf) { WITH_SESSION(0, did, rc = dtmf && strchr("0123456789*#ABCD", toupper((unsigned char)dtmf)) ? 0 : -1); }
AM_API int am_session_reject_video(int did, int reject) { (void)reject; WITH_SESSION(0, did, (void)s); }
AM_API int am_session_answer_request(int tid, int did, int code) { (void)tid; WITH_SESSION(0, did, rc = code >= 100 && code < 700 ? 0 : -1); }
AM_API int am_session_send_notify(int did, const char *state, const char *ctype, const char *body, int len) { (void)state, (void)ctype; WITH_SESSION(0, did, rc = body && len >= 0 ? 0 : -1); }

/* A blind transfer: the platform sends the far end to the number that refer_to names, and the session closes. */
AM_API int am_session_refer(int did, const char *refer_to, const char *from)
{
    (void)from;
    AM_NAMEADDR target;
    if (!refer_to || am_helper_get_nameaddr_info(refer_to, &target) < 0 || !target.username[0]) return -1;
    WITH_SESSION(0, did, {
        copy(s->referto, refer_to, sizeof s->referto);
        send_platform("REFER %s %s", s->callid, target.username);
    });
}

AM_API int am_session_get_referto(int did, AM_STRING256 *uri, int keep_header)
{
    (void)keep_header;
    WITH_SESSION(0, did, if (!uri || !s->referto[0]) rc = -1; else copy(uri->uri, s->referto, sizeof uri->uri));
}

static int bandwidth(int did, AM_BANDWIDTH_STATS *stats) { WITH_SESSION(0, did, if (stats) memset(stats, 0, sizeof *stats)); }
AM_API int am_session_get_audio_bandwidth(int did, AM_BANDWIDTH_STATS *stats) { return bandwidth(did, stats); }
AM_API int am_session_get_video_bandwidth(int did, AM_BANDWIDTH_STATS *stats) { return bandwidth(did, stats); }
AM_API int am_session_get_screensharing_bandwidth(int did, AM_BANDWIDTH_STATS *stats) { return bandwidth(did, stats); }
AM_API int am_session_get_dataevents_bandwidth(int did, AM_BANDWIDTH_STATS *stats) { return bandwidth(did, stats); }
AM_API int am_session_send_dataevents(int did, MST140Block *block) { WITH_SESSION(0, did, rc = block && block->utf8_string && block->size >= 0 ? 0 : -1); }
/* The session whose call-id a Replaces header names, or -1. */
AM_API int am_session_find_by_replaces(am_message *msg)
{
    for (int i = 0; msg && i < msg->nheaders; i++) {
        if (strcmp(msg->header_name[i], "Replaces") || strncmp(msg->header_value[i], "call-", 5)) continue;
        am_lock();
        am_session *s = find_session(atoi(msg->header_value[i] + 5), 0);
        int cid = s ? s->cid : -1;
        am_unlock();
        return cid;
    }
    return -1;
}

/* ---- events ---- */

AM_API int am_event_get(EXOSIP_EVENT *evt)
{
    if (!evt) return -1;
    am_lock();
    receive_platform();
    long long now = am_now_ms();
    /* The registration is sent again every 30 s, so that a platform that started again knows the softphone. */
    if (registration && proxy_len > 0 && now >= register_due) {
        send_platform("REGISTER %s %s", username, password);
        register_due = now + 30000;
    }
    int found = nevents > 0;
    if (found) {
        *evt = events[0];
        memmove(&events[0], &events[1], (size_t)(nevents - 1) * sizeof events[0]);
        nevents--;
    }
    am_unlock();
    return found ? 0 : -50;
}

AM_API int am_event_release(EXOSIP_EVENT *evt)
{
    if (!evt) return -1;
    message_free(evt->request);
    message_free(evt->response);
    evt->request = evt->response = NULL;
    return 0;
}

/* ---- messages ---- */

AM_API int am_message_get_messageinfo(am_message *msg, AM_MESSAGEINFO *info)
{
    if (!msg || !info) return -1;
    *info = msg->info;
    return 0;
}

AM_API int am_message_get_header(am_message *msg, const char *name, AM_HEADER *header)
{
    if (!msg || !name || !header) return -1;
    for (int i = 0, seen = 0; i < msg->nheaders; i++) {
        const char *a = msg->header_name[i], *b = name;
        while (*a && tolower((unsigned char)*a) == tolower((unsigned char)*b)) a++, b++;
        if (!*a && !*b && seen++ == header->index) {
            copy(header->header_value, msg->header_value[i], sizeof header->header_value);
            return 0;
        }
    }
    return -1;
}

AM_API int am_message_get_bodyinfo(am_message *msg, int index, AM_BODYINFO *info)
{
    if (!msg || !info || !msg->body || index != 0) return -1;
    info->index = 0;
    info->content_length = (int)strlen(msg->body);
    copy(info->content_type, msg->content_type, sizeof info->content_type);
    info->attachment = malloc(strlen(msg->body) + 1);
    if (!info->attachment) return -1;
    strcpy(info->attachment, msg->body);
    return 0;
}

AM_API int am_message_release_bodyinfo(AM_BODYINFO *info)
{
    if (!info) return -1;
    free(info->attachment);
    info->attachment = NULL;
    return 0;
}

AM_API int am_message_answer(int tid, int code) { return tid > 0 && code >= 100 && code < 700 ? 0 : -1; }

AM_API int am_message_set_header(am_message *msg, const char *name, const char *value) { return message_set_header(msg, name, value); }

AM_API int am_message_set_body(am_message *msg, const char *content_type, const char *body, int size)
{
    if (!msg || !body || size < 0) return -1;
    free(msg->body);
    msg->body = malloc((size_t)size + 1);
    if (!msg->body) return -1;
    memcpy(msg->body, body, (size_t)size);
    msg->body[size] = 0;
    copy(msg->content_type, content_type, sizeof msg->content_type);
    return 0;
}

/* Splits ["Display Name"] <scheme:user@host[:port]> (or the bare uri) into its parts. */
AM_API int am_helper_get_nameaddr_info(const char *nameaddr, AM_NAMEADDR *out)
{
    if (!nameaddr || !out) return -1;
    memset(out, 0, sizeof *out);
    const char *lt = strchr(nameaddr, '<'), *uri = lt ? lt + 1 : nameaddr;
    if (lt) {
        const char *a = nameaddr, *b = lt;
        while (a < b && (*a == ' ' || *a == '"')) a++;
        while (b > a && (b[-1] == ' ' || b[-1] == '"')) b--;
        memcpy(out->displayname, a, (size_t)(b - a) < sizeof out->displayname ? (size_t)(b - a) : sizeof out->displayname - 1);
    }
    const char *colon = strchr(uri, ':');
    if (!colon) return -1;
    memcpy(out->scheme, uri, (size_t)(colon - uri) < sizeof out->scheme ? (size_t)(colon - uri) : sizeof out->scheme - 1);
    const char *rest = colon + 1, *at = strchr(rest, '@'), *end = rest + strcspn(rest, ">;?");
    if (at && at < end) {
        memcpy(out->username, rest, (size_t)(at - rest));
        rest = at + 1;
    }
    const char *port = memchr(rest, ':', (size_t)(end - rest));
    memcpy(out->host, rest, (size_t)((port ? port : end) - rest));
    if (port) memcpy(out->port, port + 1, (size_t)(end - port - 1));
    return 0;
}

/* ---- subscriptions: requests are built, then sent (and freed) ---- */

AM_API int am_insubscription_answer(int tid, int did, int code) { (void)did; return tid > 0 && code >= 100 && code < 700 ? 0 : -1; }

AM_API int am_insubscription_build_notify(int did, int status, int reason, am_message **notify)
{
    (void)status, (void)reason;
    if (did <= 0 || !notify || !(*notify = message_new(0, "NOTIFY", ""))) return -1;
    return 0;
}

AM_API int am_insubscription_send_request(int did, am_message *request)
{
    if (did <= 0 || !request) return -1;
    message_free(request);
    return 0;
}

AM_API int am_subscription_build_initial_refer(const char *identity, const char *url, const char *proxy, const char *route,
                                               const char *accept, const char *refer_to, const char *referred_by, am_message **refer)
{
    (void)proxy, (void)route, (void)accept;
    if (!identity || !*identity || !url || !*url || !refer_to || !*refer_to || !refer || !(*refer = message_new(0, "REFER", ""))) return -1;
    copy((*refer)->info.sip_from, identity, sizeof (*refer)->info.sip_from);
    copy((*refer)->info.sip_to, url, sizeof (*refer)->info.sip_to);
    message_set_header(*refer, "Refer-To", refer_to);
    message_set_header(*refer, "Referred-By", referred_by);
    return 0;
}

AM_API int am_subscription_start_with_initial_request(am_message *refer)
{
    if (!initialized || !network_started || !refer) return -1;
    message_free(refer);
    return 0;
}
