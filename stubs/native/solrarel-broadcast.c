/*
 * Stand-in for solrarel-broadcast.dll, the native broadcast library of the client
 * (src/Interop/SolrarelBroadcastLib.cs imports it). It exports the same entry
 * points and does plain work from its inputs: a file log sink, named stand-in devices whose
 * producer threads call the sinks they were given, games tracked by process id, frame
 * generators. No capture, no injection, no encoding.
 *
 * Build: gcc -shared -fPIC -O2 -o libsolrarel-broadcast.so solrarel-broadcast.c -lpthread -lm
 * Devices: SOLRAREL_STUB_CAMERAS / SOLRAREL_STUB_MICROPHONES ("A;B"), SOLRAREL_STUB_BUSY_CAMERAS.
 */
#define _GNU_SOURCE
#include <math.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef void (*video_sink)(const void *data, uint32_t bytes, uint32_t format, uint32_t w, uint32_t h, uint64_t ts, void *ctx);
typedef void (*audio_sink)(const void *data, uint32_t bytes, uint32_t format, uint32_t channels, uint32_t mask,
                           uint32_t align, uint32_t rate, uint32_t bits, uint64_t ts, void *ctx);

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))
#define FMT_I420 FOURCC('I', '4', '2', '0')
#define FMT_RGB32 3u
#define FMT_FLOAT 1u
enum { SEV_NONE = 3 }; /* LogSeverity: Debug, Info, Error, None, Fatal, Warning */

static uint64_t now_us(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint64_t)t.tv_sec * 1000000u + t.tv_nsec / 1000;
}

/* ---- logging ---- */
static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static FILE *log_file;
static char *log_path;
static uint32_t log_min, log_flush, debug_min = SEV_NONE;

static void write_log(uint32_t sev, const char *msg, const char *file, int line)
{
    pthread_mutex_lock(&log_lock);
    if (log_file && sev != SEV_NONE && log_min != SEV_NONE && sev >= log_min) {
        time_t t = time(NULL);
        struct tm tm;
        char stamp[32];
        gmtime_r(&t, &tm);
        strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%SZ", &tm);
        fprintf(log_file, "%s [%u] %s:%d %s\n", stamp, sev, file ? file : "", line, msg ? msg : "");
        if (sev >= log_flush)
            fflush(log_file);
    }
    if (debug_min != SEV_NONE && sev >= debug_min)
        fprintf(stderr, "[%u] %s\n", sev, msg ? msg : "");
    pthread_mutex_unlock(&log_lock);
}

void EstablishLoggingMailSlots(void) {}
void TerminateLoggingMailSlots(void) {}

void BroadcastLogMessage(uint32_t sev, const char *msg, const char *file, int32_t line) { write_log(sev, msg, file, line); }
void BroadcastAddOutputDebugLogSink(uint32_t min) { debug_min = min; }

void BroadcastAddFileLogSink(uint32_t min, const char *file, uint32_t flush)
{
    pthread_mutex_lock(&log_lock);
    if (log_file)
        fclose(log_file);
    free(log_path);
    log_path = strdup(file);
    log_file = fopen(log_path, "a");
    log_min = min;
    log_flush = flush;
    pthread_mutex_unlock(&log_lock);
}

void BroadcastRotateLogFile(const char *rotated)
{
    pthread_mutex_lock(&log_lock);
    if (log_file) {
        fclose(log_file);
        rename(log_path, rotated);
        log_file = fopen(log_path, "a");
    }
    pthread_mutex_unlock(&log_lock);
}

/* WebRTC severities (Sensitive..None) written at Debug, Info or Warning. */
static void webrtc_log(int sev, const char *msg)
{
    if (sev < 0 || sev >= 5)
        return;
    write_log(sev >= 3 && sev < 5 ? 5 : sev == 2 ? 1 : 0, msg, "webrtc", 0);
}

void *BroadcastGetWebrtcLogSink(void) { return (void *)webrtc_log; }

/* ---- device names ---- */
void BroadcastFreeString(char *s) { free(s); }

static char *names(const char *env, const char *dflt)
{
    const char *v = getenv(env);
    char *s = strdup(v && *v ? v : dflt);
    for (char *p = s; *p; p++)
        if (*p == ';')
            *p = '\n';
    return s;
}

static int listed(const char *env, const char *dflt, const char *name)
{
    char *s = names(env, dflt), *save = NULL;
    int found = 0;
    for (char *tok = strtok_r(s, "\n", &save); tok && !found; tok = strtok_r(NULL, "\n", &save))
        found = strcmp(tok, name) == 0;
    free(s);
    return found;
}

char *BroadcastGetVideoCaptureDeviceNames(void) { return names("SOLRAREL_STUB_CAMERAS", "Stub Camera"); }
char *BroadcastGetAudioCaptureDeviceNames(void) { return names("SOLRAREL_STUB_MICROPHONES", "Stub Microphone"); }

char *BroadcastDefaultMicrophoneId(void)
{
    char *s = BroadcastGetAudioCaptureDeviceNames();
    s[strcspn(s, "\n")] = 0;
    return s;
}

/* ---- sources: a producer thread calling its sinks under a recursive lock ---- */
#define MAX_SINKS 32
typedef struct {
    uint32_t id;
    void *fn, *ctx;
    int wpf;
} sink;

enum { CAMERA, MICROPHONE, DESKTOP, GAME };
typedef struct source {
    int kind;
    uint32_t w, h, next_id;
    double tone, level, phase;
    pthread_mutex_t lock;
    pthread_t thread;
    int running;
    sink sinks[MAX_SINKS];
    /* games */
    uint32_t pid;
    int overlay_state, dirty, acknowledged, alignment;
    struct source *next;
} source;

static source *new_source(int kind)
{
    source *s = calloc(1, sizeof *s);
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&s->lock, &a);
    s->kind = kind;
    return s;
}

static void video_frame(source *s, uint8_t *i420, uint8_t *rgb, uint32_t n)
{
    uint32_t w = s->w, h = s->h, y0 = (n * 4) % h;
    memset(i420, 16, w * h);
    memset(i420 + w * h, 128, w * h / 2);
    for (uint32_t x = 0; x < w; x++) /* a bright bar moving down the picture */
        i420[y0 * w + x] = 235;
    for (uint32_t i = 0; i < w * h; i++) {
        uint8_t v = i420[i] == 235 ? 255 : 0;
        rgb[4 * i] = rgb[4 * i + 1] = rgb[4 * i + 2] = v;
        rgb[4 * i + 3] = 255;
    }
}

static void *produce(void *arg)
{
    source *s = arg;
    int video = s->kind == CAMERA || s->kind == GAME;
    uint32_t period = video ? 1000000 / 15 : 10000, n = 0, frames = 480;
    uint8_t *i420 = video ? malloc(s->w * s->h * 3 / 2) : NULL, *rgb = video ? malloc(s->w * s->h * 4) : NULL;
    float *pcm = video ? NULL : malloc(frames * 2 * sizeof(float));
    uint64_t next = now_us();
    for (;;) {
        pthread_mutex_lock(&s->lock);
        if (!s->running) {
            pthread_mutex_unlock(&s->lock);
            break;
        }
        uint64_t ts = now_us();
        if (video) {
            video_frame(s, i420, rgb, n);
            for (int i = 0; i < MAX_SINKS; i++) {
                sink *k = &s->sinks[i];
                if (!k->id)
                    continue;
                if (k->wpf || s->kind == GAME)
                    ((video_sink)k->fn)(rgb, s->w * s->h * 4, FMT_RGB32, s->w, s->h, ts, k->ctx);
                else
                    ((video_sink)k->fn)(i420, s->w * s->h * 3 / 2, FMT_I420, s->w, s->h, ts, k->ctx);
            }
        } else {
            for (uint32_t i = 0; i < frames; i++) {
                pcm[2 * i] = pcm[2 * i + 1] = (float)(s->level * sin(s->phase));
                s->phase += 2 * M_PI * s->tone / 48000;
            }
            for (int i = 0; i < MAX_SINKS; i++)
                if (s->sinks[i].id)
                    ((audio_sink)s->sinks[i].fn)(pcm, frames * 8, FMT_FLOAT, 2, 3, 8, 48000, 32, ts, s->sinks[i].ctx);
        }
        pthread_mutex_unlock(&s->lock);
        n++;
        next += period;
        uint64_t t = now_us();
        if (next > t)
            usleep(next - t);
    }
    free(i420);
    free(rgb);
    free(pcm);
    return NULL;
}

static void start(source *s)
{
    pthread_mutex_lock(&s->lock);
    int was = s->running;
    s->running = 1;
    pthread_mutex_unlock(&s->lock);
    if (!was)
        pthread_create(&s->thread, NULL, produce, s);
}

/* Returns once the thread has ended, so no sink is called after it. */
static void stop(source *s)
{
    pthread_mutex_lock(&s->lock);
    int was = s->running;
    s->running = 0;
    pthread_mutex_unlock(&s->lock);
    if (was)
        pthread_join(s->thread, NULL);
}

static uint32_t add_sink(source *s, void *fn, void *ctx, int wpf)
{
    uint32_t id = 0;
    if (!s || !fn)
        return 0;
    pthread_mutex_lock(&s->lock);
    for (int i = 0; i < MAX_SINKS && !id; i++)
        if (!s->sinks[i].id) {
            if (++s->next_id == 0xFFFFFFFFu)
                s->next_id = 1;
            s->sinks[i] = (sink){s->next_id, fn, ctx, wpf};
            id = s->next_id;
        }
    pthread_mutex_unlock(&s->lock);
    return id;
}

/* Takes the lock the producer holds while calling sinks: an in-flight call ends first. */
static void remove_sink(source *s, uint32_t id)
{
    if (!s || !id)
        return;
    pthread_mutex_lock(&s->lock);
    for (int i = 0; i < MAX_SINKS; i++)
        if (s->sinks[i].id == id)
            s->sinks[i].id = 0;
    pthread_mutex_unlock(&s->lock);
}

static void destroy(source *s)
{
    if (!s)
        return;
    stop(s);
    pthread_mutex_destroy(&s->lock);
    free(s);
}

void *BroadcastActivateVideoCaptureDeviceNamed(const char *name, uint32_t w, uint32_t h)
{
    if (!name || !w || !h || !listed("SOLRAREL_STUB_CAMERAS", "Stub Camera", name) ||
        listed("SOLRAREL_STUB_BUSY_CAMERAS", "", name))
        return NULL;
    source *s = new_source(CAMERA);
    s->w = w & ~1u;
    s->h = h & ~1u;
    start(s);
    return s;
}

void BroadcastDeactivateVideoCaptureDevice(void *cam) { destroy(cam); }
uint32_t BroadcastAddSinkToVideoCaptureDevice(void *cam, void *fn, void *ctx) { return add_sink(cam, fn, ctx, 0); }
uint32_t BroadcastAddWPFSinkToVideoCaptureDevice(void *cam, void *fn, void *ctx) { return add_sink(cam, fn, ctx, 1); }
void BroadcastRemoveSinkFromVideoCaptureDevice(void *cam, uint32_t id) { remove_sink(cam, id); }

static source *audio(int kind, double tone, double level)
{
    source *s = new_source(kind);
    s->tone = tone;
    s->level = level;
    start(s);
    return s;
}

void *BroadcastActivateAudioCaptureDeviceNamed(const char *name)
{
    if (!name || !listed("SOLRAREL_STUB_MICROPHONES", "Stub Microphone", name))
        return NULL;
    return audio(MICROPHONE, 440, 0.25);
}

void BroadcastDeactivateAudioCaptureDevice(void *mic) { destroy(mic); }
uint32_t BroadcastAddSinkToAudioCaptureDevice(void *mic, void *fn, void *ctx) { return add_sink(mic, fn, ctx, 0); }
void BroadcastRemoveSinkFromAudioCaptureDevice(void *mic, uint32_t id) { remove_sink(mic, id); }

void *BroadcastActivateDesktopAudioCapture(void) { return audio(DESKTOP, 220, 0.05); }
void BroadcastDeactivateDesktopAudioCapture(void *d) { destroy(d); }
uint32_t BroadcastAddSinkToDesktopAudioCapture(void *d, void *fn, void *ctx) { return add_sink(d, fn, ctx, 0); }
void BroadcastRemoveSinkFromDesktopAudioCapture(void *d, uint32_t id) { remove_sink(d, id); }

/* ---- games: tracked by process id ---- */
static pthread_mutex_t games_lock = PTHREAD_MUTEX_INITIALIZER;
static source *games;

void *BroadcastInjectTarget(uint32_t pid, uint32_t tid)
{
    (void)tid;
    if (!pid || kill((pid_t)pid, 0) != 0)
        return NULL;
    source *g = new_source(GAME);
    g->pid = pid;
    g->w = 1280;
    g->h = 720;
    pthread_mutex_lock(&games_lock);
    g->next = games;
    games = g;
    pthread_mutex_unlock(&games_lock);
    return g;
}

void BroadcastDestroyGame(void *game)
{
    pthread_mutex_lock(&games_lock);
    for (source **p = &games; *p; p = &(*p)->next)
        if (*p == game) {
            *p = ((source *)game)->next;
            break;
        }
    pthread_mutex_unlock(&games_lock);
    destroy(game);
}

int32_t BroadcastWaitForProcessHook(uint32_t pid, uint32_t timeout_ms)
{
    uint64_t end = now_us() + (uint64_t)timeout_ms * 1000;
    do {
        int hooked = 0;
        pthread_mutex_lock(&games_lock);
        for (source *g = games; g; g = g->next)
            hooked |= g->pid == pid;
        pthread_mutex_unlock(&games_lock);
        if (hooked && kill((pid_t)pid, 0) == 0)
            return 1;
        usleep(10000);
    } while (now_us() < end);
    return 0;
}

static void overlay(source *g, int state)
{
    if (!g)
        return;
    pthread_mutex_lock(&g->lock);
    g->overlay_state = state;
    g->dirty = 1;
    pthread_mutex_unlock(&g->lock);
}

void BroadcastReadyToStream(void *g) { overlay(g, 1); }
void BroadcastOnline(void *g) { overlay(g, 2); }
void BroadcastOffline(void *g) { overlay(g, 3); }
void BroadcastWarning(void *g) { overlay(g, 4); }

int32_t BroadcastShouldUpdateOverlay(void *game)
{
    source *g = game;
    if (!g)
        return 0;
    pthread_mutex_lock(&g->lock);
    int r = g->dirty && g->running;
    pthread_mutex_unlock(&g->lock);
    return r;
}

void BroadcastOverlayReady(void *game)
{
    source *g = game;
    if (!g)
        return;
    pthread_mutex_lock(&g->lock);
    g->dirty = 0;
    pthread_mutex_unlock(&g->lock);
}

void BroadcastAcknowledgeHook(void *game)
{
    if (game)
        ((source *)game)->acknowledged = 1;
}

void BroadcastSetOverlayAlignment(void *game, int32_t alignment)
{
    if (game)
        ((source *)game)->alignment = alignment;
}

void BroadcastGameStartCapture(void *game)
{
    if (game)
        start(game);
}

void BroadcastGameStopCapture(void *game)
{
    if (game)
        stop(game);
}

uint32_t BroadcastGameAddVideoSink(void *game, void *fn, void *ctx) { return add_sink(game, fn, ctx, 0); }
void BroadcastGameRemoveVideoSink(void *game, uint32_t id) { remove_sink(game, id); }

/* ---- frame generators: one black I420 frame handed to fn on the caller's thread ---- */
typedef struct {
    uint32_t w, h;
    void *fn, *ctx;
    uint8_t *frame;
} generator;

void *BroadcastNewFrameGenerator(uint32_t w, uint32_t h, void *fn, void *ctx)
{
    generator *g = calloc(1, sizeof *g);
    *g = (generator){w & ~1u, h & ~1u, fn, ctx, NULL};
    g->frame = malloc(g->w * g->h * 3 / 2);
    memset(g->frame, 16, g->w * g->h);
    memset(g->frame + g->w * g->h, 128, g->w * g->h / 2);
    return g;
}

void BroadcastDeleteFrameGenerator(void *gen)
{
    generator *g = gen;
    if (g) {
        free(g->frame);
        free(g);
    }
}

void BroadcastGenerateFrame(void *gen)
{
    generator *g = gen;
    if (g && g->fn)
        ((video_sink)g->fn)(g->frame, g->w * g->h * 3 / 2, FMT_I420, g->w, g->h, now_us(), g->ctx);
}
