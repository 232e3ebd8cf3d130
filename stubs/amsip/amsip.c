/* Stand-in for the amsip SIP/RTP SDK (amsip.dll), which can't be had here. It exports the entry points that the
 * softphone's AmsipApi.cs calls, with the struct layouts AmsipApi declares, and keeps a plain state: two sound cards
 * each way, a registration that is accepted, outgoing sessions that go through proceeding, ringing and answered,
 * and the events of all this, handed out by am_event_get. No SIP or RTP goes on the network. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#ifdef _WIN32
#include <windows.h>
#define AM_API __declspec(dllexport)
static SRWLOCK am_mutex = SRWLOCK_INIT;
static void am_lock(void) { AcquireSRWLockExclusive(&am_mutex); }
static void am_unlock(void) { ReleaseSRWLockExclusive(&am_mutex); }
static long long am_now_ms(void) { return (long long)GetTickCount64(); }
#else
#include <pthread.h>
#include <time.h>
#define AM_API __attribute__((visibility("default")))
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
enum { REGISTRATION_SUCCESS = 0, REGISTRATION_FAILURE = 1, CALL_PROCEEDING = 5, CALL_RINGING = 6, CALL_ANSWERED = 7, CALL_CLOSED = 21, CALL_RELEASED = 22 };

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

/* A SIP message as the engine keeps it: its first line, its headers and its body. */
typedef struct {
    AM_MESSAGEINFO info;
    int nheaders;
    char header_name[MAX_HEADERS][64];
    char header_value[MAX_HEADERS][1024];
    char content_type[1024];
    char *body;
} am_message;

typedef struct { int used, cid, did, onhold, muted; char from[1024], to[1024], referto[256]; } am_session;
typedef struct { long long due; EXOSIP_EVENT evt; } am_pending;

static int initialized, network_started, next_id = 1;
static char username[256];
static am_session sessions[MAX_SESSIONS];
static am_pending events[MAX_EVENTS];
static int nevents;
static AM_CODEC_INFO codecs[MAX_CODECS];
static int selected_in, selected_out;
static const char *const cards[2] = { "Haut-parleurs / Microphone (Realtek Audio)", "Casque (USB Audio)" };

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

static void queue_event(int delay_ms, int type, int rid, int cid, int did, am_message *request, am_message *response)
{
    if (nevents >= MAX_EVENTS) {
        message_free(request);
        message_free(response);
        return;
    }
    am_pending *p = &events[nevents++];
    memset(p, 0, sizeof *p);
    p->due = am_now_ms() + delay_ms;
    p->evt.type = type;
    p->evt.rid = rid;
    p->evt.cid = cid;
    p->evt.did = did;
    p->evt.tid = next_id++;
    p->evt.request = request;
    p->evt.response = response;
}

/* A response of the far end in a session, built from the session's own data. */
static am_message *session_response(am_session *s, int code, const char *reason)
{
    am_message *m = message_new(code, "INVITE", reason);
    if (!m) return NULL;
    copy(m->info.sip_from, s->from, sizeof m->info.sip_from);
    copy(m->info.sip_to, s->to, sizeof m->info.sip_to);
    if (code > 100) strncat(m->info.sip_to, ";tag=stand-in", sizeof m->info.sip_to - strlen(m->info.sip_to) - 1);
    copy(m->info.sip_contact, s->to, sizeof m->info.sip_contact);
    copy(m->info.target, s->to, sizeof m->info.target);
    snprintf(m->info.sip_call_id, sizeof m->info.sip_call_id, "call-%d", s->cid);
    message_set_header(m, "P-Asserted-Identity", s->to);
    return m;
}

static void drop_events(int cid)
{
    int kept = 0;
    for (int i = 0; i < nevents; i++) {
        if (events[i].evt.cid == cid) {
            message_free(events[i].evt.request);
            message_free(events[i].evt.response);
        } else {
            events[kept++] = events[i];
        }
    }
    nevents = kept;
}

static void clear_all(void)
{
    for (int i = 0; i < nevents; i++) {
        message_free(events[i].evt.request);
        message_free(events[i].evt.response);
    }
    nevents = 0;
    memset(sessions, 0, sizeof sessions);
    network_started = 0;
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
    am_unlock();
    return 0;
}

AM_API int am_network_start(const char *transport, int maxfd)
{
    (void)maxfd;
    if (!initialized || !transport || (strcmp(transport, "UDP") && strcmp(transport, "TCP") && strcmp(transport, "TLS"))) return -1;
    network_started = 1;
    return 0;
}

AM_API int am_codec_attr_modify(AM_CODEC_ATTR *attr) { return attr && attr->ptime >= 0 ? 0 : -1; }
AM_API int am_video_codec_attr_modify(AM_VIDEO_CODEC_ATTR *attr) { return attr && attr->upload_bandwidth >= 0 && attr->download_bandwidth >= 0 ? 0 : -1; }

AM_API int am_codec_info_modify(AM_CODEC_INFO *info, int index)
{
    if (!info || index < 0 || index >= MAX_CODECS) return -1;
    codecs[index] = *info;
    return 0;
}

/* ---- sound cards: two each way ---- */

/* Card -1 is the default one: the card selected last. */
static int find_card(AM_SNDCARD *card, int selected)
{
    if (!initialized || !card) return -1;
    if (card->card == -1) card->card = selected;
    if (card->card < 0 || card->card > 1) return -1;
    copy(card->name, cards[card->card], sizeof card->name);
    copy(card->driver_type, "WASAPI", sizeof card->driver_type);
    card->capabilities = 3;
    return 0;
}

AM_API int am_option_find_in_sound_card(AM_SNDCARD *card) { return find_card(card, selected_in); }
AM_API int am_option_find_out_sound_card(AM_SNDCARD *card) { return find_card(card, selected_out); }
AM_API int am_option_find_camera(AM_CAMERA *camera) { (void)camera; return -1; }
AM_API int am_option_select_in_sound_card(int index) { return index == 0 || index == 1 ? (selected_in = index, 0) : -1; }
AM_API int am_option_select_out_sound_card(int index) { return index == 0 || index == 1 ? (selected_out = index, 0) : -1; }

/* ---- registration ---- */

AM_API int am_register_start(const char *from, const char *to, const char *proxy, int expire_seconds)
{
    (void)proxy;
    if (!from || !*from || !to || !*to || expire_seconds <= 0) return -1;
    am_lock();
    int rid = -1;
    if (initialized && network_started) {
        rid = next_id++;
        am_message *answer = username[0] ? message_new(200, "REGISTER", "OK") : message_new(401, "REGISTER", "Unauthorized");
        if (answer) copy(answer->info.sip_from, from, sizeof answer->info.sip_from), copy(answer->info.sip_to, from, sizeof answer->info.sip_to);
        queue_event(100, username[0] ? REGISTRATION_SUCCESS : REGISTRATION_FAILURE, rid, 0, 0, NULL, answer);
    }
    am_unlock();
    return rid;
}

/* ---- sessions ---- */

AM_API int am_session_start(const char *from, const char *to, const char *proxy, const char *route)
{
    (void)proxy, (void)route;
    if (!to || !*to) return -1;
    am_lock();
    am_session *s = NULL;
    for (int i = 0; i < MAX_SESSIONS && !s; i++)
        if (!sessions[i].used) s = &sessions[i];
    int cid = -1;
    if (initialized && network_started && s) {
        memset(s, 0, sizeof *s);
        s->used = 1;
        s->cid = cid = next_id++;
        s->did = next_id++;
        copy(s->from, from, sizeof s->from);
        copy(s->to, to, sizeof s->to);
        queue_event(100, CALL_PROCEEDING, 0, s->cid, 0, NULL, session_response(s, 100, "Trying"));
        queue_event(600, CALL_RINGING, 0, s->cid, s->did, NULL, session_response(s, 180, "Ringing"));
        queue_event(2500, CALL_ANSWERED, 0, s->cid, s->did, NULL, session_response(s, 200, "OK"));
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

AM_API int am_session_answer(int tid, int did, int code, int send_date) { (void)tid, (void)send_date; WITH_SESSION(0, did, rc = code >= 100 && code < 700 ? 0 : -1); }

AM_API int am_session_stop(int cid, int did, int sip_code)
{
    (void)sip_code;
    WITH_SESSION(cid, did, {
        drop_events(s->cid);
        queue_event(50, CALL_CLOSED, 0, s->cid, s->did, message_new(0, "BYE", ""), NULL);
        queue_event(100, CALL_RELEASED, 0, s->cid, s->did, NULL, NULL);
        s->used = 0;
    });
}

AM_API int am_session_hold(int did, const char *hold_file) { (void)hold_file; WITH_SESSION(0, did, rc = s->onhold ? -1 : 0; s->onhold = 1); }
AM_API int am_session_off_hold(int did) { WITH_SESSION(0, did, rc = s->onhold ? 0 : -1; s->onhold = 0); }
AM_API int am_session_mute(int did) { WITH_SESSION(0, did, rc = s->muted ? -1 : 0; s->muted = 1); }
AM_API int am_session_unmute(int did) { WITH_SESSION(0, did, rc = s->muted ? 0 : -1; s->muted = 0); }
AM_API int am_session_send_rtp_dtmf(int did, char dtmf) { WITH_SESSION(0, did, rc = dtmf && strchr("0123456789*#ABCD", toupper((unsigned char)dtmf)) ? 0 : -1); }
AM_API int am_session_reject_video(int did, int reject) { (void)reject; WITH_SESSION(0, did, (void)s); }
AM_API int am_session_answer_request(int tid, int did, int code) { (void)tid; WITH_SESSION(0, did, rc = code >= 100 && code < 700 ? 0 : -1); }
AM_API int am_session_send_notify(int did, const char *state, const char *ctype, const char *body, int len) { (void)state, (void)ctype; WITH_SESSION(0, did, rc = body && len >= 0 ? 0 : -1); }

/* A blind transfer: the far end accepts it, leaves for refer_to, and the session closes. */
AM_API int am_session_refer(int did, const char *refer_to, const char *from)
{
    (void)from;
    if (!refer_to || !*refer_to) return -1;
    WITH_SESSION(0, did, {
        copy(s->referto, refer_to, sizeof s->referto);
        drop_events(s->cid);
        queue_event(300, CALL_CLOSED, 0, s->cid, s->did, message_new(0, "BYE", ""), NULL);
        queue_event(350, CALL_RELEASED, 0, s->cid, s->did, NULL, NULL);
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
    int found = -1;
    long long now = am_now_ms();
    for (int i = 0; i < nevents && found < 0; i++)
        if (events[i].due <= now) found = i;
    if (found >= 0) {
        *evt = events[found].evt;
        memmove(&events[found], &events[found + 1], (size_t)(nevents - found - 1) * sizeof events[0]);
        nevents--;
    }
    am_unlock();
    return found >= 0 ? 0 : -50;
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
