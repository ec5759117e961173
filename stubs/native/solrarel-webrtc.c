/*
 * Stand-in for solrarel-webrtc.dll, the native WebRTC library of the client
 * (src/Interop/SolrarelWebRtcLib.cs imports it). It exports the same entry points
 * and does plain work from its inputs: offers describe the connection's selected sources, ICE
 * candidates are reported from a thread and then the end of gathering, stats are JSON built from
 * what the sink adapters have counted. No network, no encoding.
 *
 * Build: gcc -shared -fPIC -O2 -o libsolrarel-webrtc.so solrarel-webrtc.c -lpthread
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct {
    const char *sdp, *sdpMid;
    int32_t sdpMLineIndex;
} ice_candidate;
typedef void (*ice_callback)(ice_candidate candidate);
typedef void (*stats_callback)(const char *json, void *ctx);
typedef void (*log_sink)(int severity, const char *msg);

static log_sink logger;
static int log_min = 5;
static char encoder[64] = "default";
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void say(int sev, const char *msg)
{
    if (logger && sev >= log_min)
        logger(sev, msg);
}

int32_t WebrtcInitialize(void *sink, int32_t min)
{
    logger = (log_sink)sink;
    log_min = min;
    say(2, "webrtc stand-in initialized");
    return 1;
}

void WebrtcFreeString(char *s) { free(s); }

void WebrtcSetH264EncoderType(const char *e)
{
    pthread_mutex_lock(&lock);
    snprintf(encoder, sizeof encoder, "%s", e ? e : "");
    pthread_mutex_unlock(&lock);
}

typedef struct {
    uint64_t frames, bytes;
    uint32_t w, h, format;
} video_source;

typedef struct {
    int audio_device;
} factory;

#define MAX_CALLBACKS 8
typedef struct {
    factory *factory;
    video_source *evs;
    char *local, *remote;
    int offered, closed, speech, recording;
    uint32_t min_bps, max_bps, target_bps, opus_channels, opus_bps, opus_app;
    uint64_t audio_blocks, audio_bytes;
    uint32_t sample_rate, channels;
    ice_callback callbacks[MAX_CALLBACKS];
    pthread_t ice;
    int gathering;
} peer;

void *WebrtcPeerConnectionFactoryCreate(int32_t audio_device)
{
    factory *f = calloc(1, sizeof *f);
    f->audio_device = audio_device;
    return f;
}

void *WebrtcPeerConnectionFactoryCreatePeerConnection(void *f)
{
    if (!f)
        return NULL;
    peer *p = calloc(1, sizeof *p);
    p->factory = f;
    return p;
}

void *WebrtcExternalVideoSourceCreate(void) { return calloc(1, sizeof(video_source)); }
void WebrtcExternalVideoSourceFree(void *evs) { free(evs); }

int32_t WebrtcPeerConnectionSelectExternalVideoSource(void *pc, void *evs)
{
    if (!pc || !evs)
        return 0;
    ((peer *)pc)->evs = evs;
    return 1;
}

char *WebrtcPeerConnectionCreateOffer(void *pc)
{
    peer *p = pc;
    if (!p || p->closed)
        return NULL;
    char *sdp = NULL;
    size_t n = 0;
    FILE *f = open_memstream(&sdp, &n);
    unsigned long id = (unsigned long)(uintptr_t)p ^ ((unsigned long)getpid() << 20);
    fprintf(f, "v=0\r\no=- %lu 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n", id);
    fprintf(f, "a=group:BUNDLE 0%s\r\na=msid-semantic: WMS solrarel\r\n", p->evs ? " 1" : "");
    const char *ice = "a=ice-ufrag:%08lx\r\na=ice-pwd:%016lx%08lx\r\n"
                      "a=fingerprint:sha-256 %02lX:%02lX:%02lX:%02lX:%02lX:%02lX:%02lX:%02lX\r\na=setup:actpass\r\n";
    fprintf(f, "m=audio 9 UDP/TLS/RTP/SAVPF 111\r\nc=IN IP4 0.0.0.0\r\n");
    fprintf(f, ice, id & 0xffffffff, id, id >> 4, id & 255, (id >> 8) & 255, (id >> 16) & 255, (id >> 24) & 255, 1ul, 2ul, 3ul, 4ul);
    fprintf(f, "a=mid:0\r\na=sendonly\r\na=rtcp-mux\r\na=rtpmap:111 opus/48000/2\r\na=fmtp:111 minptime=10;useinbandfec=1\r\n");
    if (p->evs) {
        fprintf(f, "m=video 9 UDP/TLS/RTP/SAVPF 102\r\nc=IN IP4 0.0.0.0\r\n");
        fprintf(f, ice, id & 0xffffffff, id, id >> 4, id & 255, (id >> 8) & 255, (id >> 16) & 255, (id >> 24) & 255, 1ul, 2ul, 3ul, 4ul);
        fprintf(f, "a=mid:1\r\na=sendonly\r\na=rtcp-mux\r\na=rtpmap:102 H264/90000\r\n"
                   "a=fmtp:102 level-asymmetry-allowed=1;packetization-mode=1;profile-level-id=42e01f\r\n");
    }
    fclose(f);
    p->offered = 1;
    return sdp;
}

/* Reports one host candidate per m-section of the local description, then the end of gathering
 * (a candidate with no sdp), from its own thread as a real stack would. */
static void *gather(void *arg)
{
    peer *p = arg;
    int index = 0;
    for (const char *m = p->local; (m = strstr(m, "\nm=")) != NULL; m++, index++) {
        char cand[160], mid[16];
        snprintf(cand, sizeof cand, "candidate:%d 1 udp %u 127.0.0.1 %d typ host generation 0", index + 1, 2122260223u - index, 50000 + index);
        snprintf(mid, sizeof mid, "%d", index);
        for (int i = 0; i < MAX_CALLBACKS && p->callbacks[i]; i++)
            p->callbacks[i]((ice_candidate){cand, mid, index});
        usleep(5000);
    }
    for (int i = 0; i < MAX_CALLBACKS && p->callbacks[i]; i++)
        p->callbacks[i]((ice_candidate){NULL, NULL, -1});
    return NULL;
}

int32_t WebrtcPeerConnectionSetLocalDescription(void *pc, const char *sdp)
{
    peer *p = pc;
    if (!p || p->closed || p->gathering || !sdp || strncmp(sdp, "v=0", 3) != 0)
        return 0;
    p->local = strdup(sdp);
    p->gathering = 1;
    pthread_create(&p->ice, NULL, gather, p);
    return 1;
}

int32_t WebrtcPeerConnectionSetRemoteDescription(void *pc, const char *type, const char *sdp)
{
    peer *p = pc;
    if (!p || p->closed || !p->local || !type || strcmp(type, "answer") != 0 || !sdp || strncmp(sdp, "v=0", 3) != 0)
        return 0;
    free(p->remote);
    p->remote = strdup(sdp);
    return 1;
}

int32_t WebrtcPeerConnectionForceOpus(void *pc, uint32_t channels, uint32_t bps, uint32_t app)
{
    peer *p = pc;
    if (!p)
        return 0;
    p->opus_channels = channels;
    p->opus_bps = bps;
    p->opus_app = app;
    return 1;
}

void WebrtcPeerConnectionEnableSpeechProcessing(void *pc, int32_t enable)
{
    if (pc)
        ((peer *)pc)->speech = enable;
}

void WebrtcPeerConnectionSetOnIceCandidateCallback(void *pc, void *cb)
{
    peer *p = pc;
    for (int i = 0; p && i < MAX_CALLBACKS; i++)
        if (!p->callbacks[i]) {
            p->callbacks[i] = (ice_callback)cb;
            break;
        }
}

int32_t WebrtcPeerConnectionSetVideoBitrates(void *pc, uint32_t min, uint32_t max, uint32_t target)
{
    peer *p = pc;
    if (!p || !p->offered)
        return 0;
    p->min_bps = min;
    p->max_bps = max;
    p->target_bps = target;
    return 1;
}

void WebrtcPeerConnectionGetStatsAsync(void *pc, void *cb, void *ctx)
{
    peer *p = pc;
    char json[1024];
    video_source v = {0};
    pthread_mutex_lock(&lock);
    if (p && p->evs)
        v = *p->evs;
    snprintf(json, sizeof json,
             "[{\"connected\":%s,\"encoder_type\":\"%s\",\"video_frames\":%llu,\"video_bytes\":%llu,"
             "\"video_width\":%u,\"video_height\":%u,\"video_min_bps\":%u,\"video_max_bps\":%u,\"video_target_bps\":%u,"
             "\"audio_blocks\":%llu,\"audio_bytes\":%llu,\"audio_sample_rate\":%u,\"audio_channels\":%u,"
             "\"opus_channels\":%u,\"opus_bps\":%u,\"opus_application\":%u,\"speech_processing\":%s}]",
             p && p->remote && !p->closed ? "true" : "false", encoder, (unsigned long long)v.frames,
             (unsigned long long)v.bytes, v.w, v.h, p ? p->min_bps : 0, p ? p->max_bps : 0, p ? p->target_bps : 0,
             p ? (unsigned long long)p->audio_blocks : 0ull, p ? (unsigned long long)p->audio_bytes : 0ull,
             p ? p->sample_rate : 0, p ? p->channels : 0, p ? p->opus_channels : 0, p ? p->opus_bps : 0,
             p ? p->opus_app : 0, p && p->speech ? "true" : "false");
    pthread_mutex_unlock(&lock);
    ((stats_callback)cb)(json, ctx);
}

void WebrtcPeerConnectionClose(void *pc)
{
    peer *p = pc;
    if (!p || p->closed)
        return;
    p->closed = 1;
    if (p->gathering)
        pthread_join(p->ice, NULL);
    p->gathering = 0;
}

void WebrtcPeerConnectionFree(void *pc)
{
    peer *p = pc;
    if (!p)
        return;
    WebrtcPeerConnectionClose(p);
    free(p->local);
    free(p->remote);
    free(p);
}

int32_t WebrtcPeerConnectionStartRecordingAudioFiles(void *pc, const char *file)
{
    peer *p = pc;
    if (!p || !file || p->recording)
        return 0;
    p->recording = 1;
    return 1;
}

int32_t WebrtcPeerConnectionStopRecordingAudioFiles(void *pc)
{
    peer *p = pc;
    if (!p || !p->recording)
        return 0;
    p->recording = 0;
    return 1;
}

/* The sink adapters the broadcast library's sources call: ctx is the ExternalVideoSource for
 * video and the PeerConnection for audio. They count what reaches them. */
static void video_adapter(const void *data, uint32_t bytes, uint32_t format, uint32_t w, uint32_t h, uint64_t ts, void *ctx)
{
    (void)data, (void)ts;
    video_source *v = ctx;
    if (!v)
        return;
    pthread_mutex_lock(&lock);
    v->frames++;
    v->bytes += bytes;
    v->w = w, v->h = h, v->format = format;
    pthread_mutex_unlock(&lock);
}

static void audio_adapter(const void *data, uint32_t bytes, uint32_t format, uint32_t channels, uint32_t mask,
                          uint32_t align, uint32_t rate, uint32_t bits, uint64_t ts, void *ctx)
{
    (void)data, (void)format, (void)mask, (void)align, (void)bits, (void)ts;
    peer *p = ctx;
    if (!p)
        return;
    pthread_mutex_lock(&lock);
    p->audio_blocks++;
    p->audio_bytes += bytes;
    p->sample_rate = rate, p->channels = channels;
    pthread_mutex_unlock(&lock);
}

void *WebrtcVideoSinkAdapterPtr(void) { return (void *)video_adapter; }
void *WebrtcAudioSinkAdapterPtr(void) { return (void *)audio_adapter; }

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))

static uint8_t clamp(int v) { return v < 0 ? 0 : v > 255 ? 255 : (uint8_t)v; }

/* B,G,R,A from I420, RGB32/ARGB (copied) or RGB24; -1 for any other format or a rotation. */
int32_t WebRtcConvertToARGB(const uint8_t *src, uint32_t size, uint8_t *dst, int32_t stride, int32_t cx, int32_t cy,
                            int32_t sw, int32_t sh, int32_t cw, int32_t ch, uint16_t rotation, uint32_t fourcc)
{
    if (!src || !dst || rotation || cx < 0 || cy < 0 || cx + cw > sw || cy + ch > sh)
        return -1;
    for (int y = 0; y < ch; y++)
        for (int x = 0; x < cw; x++) {
            int sx = x + cx, sy = y + cy;
            uint8_t *o = dst + y * stride + 4 * x;
            if (fourcc == FOURCC('I', '4', '2', '0')) {
                if (size < (uint32_t)(sw * sh * 3 / 2))
                    return -1;
                int Y = src[sy * sw + sx] - 16, U = src[sw * sh + (sy / 2) * (sw / 2) + sx / 2] - 128,
                    V = src[sw * sh + (sw / 2) * (sh / 2) + (sy / 2) * (sw / 2) + sx / 2] - 128;
                o[0] = clamp((298 * Y + 516 * U + 128) >> 8);
                o[1] = clamp((298 * Y - 100 * U - 208 * V + 128) >> 8);
                o[2] = clamp((298 * Y + 409 * V + 128) >> 8);
                o[3] = 255;
            } else if (fourcc == 3 || fourcc == FOURCC('A', 'R', 'G', 'B')) {
                if (size < (uint32_t)(sw * sh * 4))
                    return -1;
                memcpy(o, src + 4 * (sy * sw + sx), 4);
            } else if (fourcc == 2) {
                if (size < (uint32_t)(sw * sh * 3))
                    return -1;
                memcpy(o, src + 3 * (sy * sw + sx), 3);
                o[3] = 255;
            } else {
                return -1;
            }
        }
    return 0;
}
