/* winapi.c - a stand-in for the Windows host's device and codec layer: winmm (wave out, wave in,
 * MIDI), msacm32 (the MP3 decoder that NAudio's Mp3FileReader asks for), user32 (caret) and
 * kernel32 (RtlZeroMemory). One Linux library, loaded by Mono under each of those names.
 *
 * Devices: wave out 0 and 1, wave in 0 (2 channels), MIDI in 0 and MIDI out 0. Each open wave
 * handle plays or records its queued headers in real time on a thread of its own, which also
 * makes the callbacks. MIDI out N comes back on MIDI in N, from a thread of the stand-in.
 * With WINAPI_STANDIN_DIR set: wave out N appends every byte it plays to waveout<N>.raw,
 * wave in N reads the data chunk of wavein<N>.wav (looped, silence without it) and MIDI out N
 * appends each short message as a hex line to midiout<N>.txt. MP3 frames are decoded by
 * libmpg123. Only the functions and flags the program and NAudio use are here. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <mpg123.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { WOUT_DEVS = 2, WIN_DEVS = 1, MIDI_DEVS = 1, QMAX = 64 };
enum { NOERROR = 0, BADDEVICEID = 2, ALLOCATED = 4, INVALHANDLE = 5, NOMEM = 7, BADFORMAT = 32, ACM_NOTPOSSIBLE = 512 };
enum { WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_BEGINLOOP = 4, WHDR_ENDLOOP = 8, WHDR_INQUEUE = 16 };
enum { CALLBACK_TYPEMASK = 0x70000, CALLBACK_FUNCTION = 0x30000 };
enum { MM_WOM_DONE = 957, MM_WIM_DATA = 960, MM_MIM_DATA = 963, TIME_SAMPLES = 2, TIME_BYTES = 4 };

typedef void (*callback)(void *handle, uint32_t msg, uintptr_t instance, uintptr_t p1, uintptr_t p2);

typedef struct
{
    unsigned char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    void *lpNext;
    uintptr_t reserved;
} WAVEHDR;

#pragma pack(push, 2)
typedef struct
{
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct
{
    uint32_t wType, value;
} MMTIME;

typedef struct
{
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint32_t dwFormats;
    uint16_t wChannels, wReserved1;
    uint32_t dwSupport;
} WAVECAPS; /* WAVEOUTCAPSA; WAVEINCAPSA is the same without dwSupport */

typedef struct
{
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint16_t wTechnology, wVoices, wNotes, wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPS; /* MIDIINCAPSA is the same with dwSupport right after szPname */

/* ---------- shared helpers ---------- */

static int datafile(const char *name, int num, int flags)
{
    const char *dir = getenv("WINAPI_STANDIN_DIR");
    char path[4096];
    if (!dir)
        return -1;
    snprintf(path, sizeof path, "%s/%s%d.%s", dir, name, num, flags ? (flags == 1 ? "raw" : "txt") : "wav");
    return open(path, flags ? O_WRONLY | O_CREAT | O_APPEND : O_RDONLY, 0644);
}

static void caps(void *dst, uint32_t size, const char *name, int num, uint16_t channels, int midi)
{
    WAVECAPS wc = { 0 };
    MIDIOUTCAPS mc = { 0 };
    char *pname = midi ? mc.szPname : wc.szPname;
    snprintf(pname, 32, "%s %d", name, num + 1);
    wc.wChannels = channels;
    mc.wTechnology = 1; /* MOD_MIDIPORT */
    mc.wChannelMask = 0xFFFF;
    memcpy(dst, midi ? (void *)&mc : (void *)&wc, size < sizeof wc ? size : sizeof wc);
}

static void after(struct timespec *t, long long ns)
{
    ns += t->tv_nsec;
    t->tv_sec += ns / 1000000000;
    t->tv_nsec = ns % 1000000000;
}

/* ---------- wave out and wave in ---------- */

typedef struct
{
    pthread_mutex_t m;
    pthread_cond_t c;
    int in, running, closing, fd;
    WAVEHDR *q[QMAX];
    int n;
    uint32_t off, pass, rate, align, volume;
    uint64_t total;
    callback cb;
    uintptr_t inst;
    unsigned char *wav;
    size_t wavlen, wavpos;
} wavedev;

static void fill(wavedev *d, unsigned char *p, uint32_t k)
{
    while (k)
    {
        size_t c = d->wavlen - d->wavpos;
        if (!d->wavlen)
        {
            memset(p, 0, k);
            return;
        }
        if (c > k)
            c = k;
        memcpy(p, d->wav + d->wavpos, c);
        d->wavpos = (d->wavpos + c) % d->wavlen;
        p += c;
        k -= c;
    }
}

typedef struct
{
    callback cb;
    void *handle;
    uint32_t msg;
    uintptr_t inst, p1, p2;
} call;

static void *callthread(void *arg)
{
    call *c = arg;
    c->cb(c->handle, c->msg, c->inst, c->p1, c->p2);
    return NULL;
}

/* Calls back, but not while Mono shuts down (a device may still be open then). From a device's
   thread the call goes on a thread that ends right after: a thread that has called into Mono
   stays attached to it, and Mono waits for such threads when it exits or unloads a domain. */
static void callout(call c, int fresh)
{
    static int (*shutting_down)(void);
    pthread_t t;
    if (!shutting_down)
        shutting_down = (int (*)(void))dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
    if (shutting_down && shutting_down())
        return;
    if (!fresh)
        callthread(&c);
    else if (pthread_create(&t, NULL, callthread, &c) == 0)
        pthread_join(t, NULL);
}

/* Marks a header done and calls back; the device lock is held on entry and on return. */
static void done(wavedev *d, WAVEHDR *h, int ours)
{
    h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    if (!d->cb)
        return;
    call c = { d->cb, d, d->in ? MM_WIM_DATA : MM_WOM_DONE, d->inst, (uintptr_t)h, 0 };
    pthread_mutex_unlock(&d->m);
    callout(c, ours);
    pthread_mutex_lock(&d->m);
}

/* The open wave devices: a call with a closed one gets MMSYSERR_INVALHANDLE, as from winmm. */
static wavedev *live[256];
static pthread_mutex_t live_m = PTHREAD_MUTEX_INITIALIZER;

static int alive(wavedev *d, int add, int del)
{
    int i, r = 0;
    pthread_mutex_lock(&live_m);
    for (i = 0; i < 256 && !r; i++)
    {
        if (add ? !live[i] : live[i] == d)
        {
            live[i] = add ? d : del ? NULL : live[i];
            r = 1;
        }
    }
    pthread_mutex_unlock(&live_m);
    return r;
}

static void *wavethread(void *arg)
{
    wavedev *d = arg;
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    pthread_mutex_lock(&d->m);
    while (!d->closing)
    {
        WAVEHDR *h;
        uint32_t chunk = d->rate / 100 / d->align * d->align, left; /* 10 ms at a time */
        if (!d->running || !d->n)
        {
            pthread_cond_wait(&d->c, &d->m);
            clock_gettime(CLOCK_MONOTONIC, &next);
            continue;
        }
        h = d->q[0];
        left = d->off < h->dwBufferLength ? h->dwBufferLength - d->off : 0;
        if (chunk == 0)
            chunk = d->align;
        if (chunk > left)
            chunk = left;
        if (d->in)
        {
            fill(d, h->lpData + d->off, chunk);
            h->dwBytesRecorded = d->off + chunk;
        }
        else if (d->fd >= 0 && write(d->fd, h->lpData + d->off, chunk) < 0)
            perror("winapi stand-in: waveout");
        d->off += chunk;
        d->total += chunk;
        after(&next, chunk * 1000000000LL / d->rate);
        while (!d->closing && pthread_cond_timedwait(&d->c, &d->m, &next) != ETIMEDOUT)
            ;
        if (d->closing || !d->n || d->q[0] != h || d->off < h->dwBufferLength)
            continue;
        d->off = 0;
        if (!d->in && (h->dwFlags & (WHDR_BEGINLOOP | WHDR_ENDLOOP)) == (WHDR_BEGINLOOP | WHDR_ENDLOOP)
            && (h->dwLoops == 0xFFFFFFFF || ++d->pass < h->dwLoops))
            continue;
        d->pass = 0;
        memmove(d->q, d->q + 1, --d->n * sizeof *d->q);
        done(d, h, 1);
    }
    pthread_mutex_unlock(&d->m);
    if (d->fd >= 0)
        close(d->fd);
    free(d->wav);
    pthread_cond_destroy(&d->c);
    pthread_mutex_destroy(&d->m);
    free(d);
    return NULL;
}

static void loadwav(wavedev *d, int num)
{
    int fd = datafile("wavein", num, 0);
    unsigned char hdr[8];
    if (fd < 0)
        return;
    lseek(fd, 12, SEEK_SET);
    while (read(fd, hdr, 8) == 8)
    {
        uint32_t size = hdr[4] | hdr[5] << 8 | hdr[6] << 16 | (uint32_t)hdr[7] << 24;
        if (memcmp(hdr, "data", 4) == 0)
        {
            d->wav = malloc(size ? size : 1);
            d->wavlen = d->wav ? read(fd, d->wav, size) : 0;
            if ((ssize_t)d->wavlen < 0)
                d->wavlen = 0;
            break;
        }
        lseek(fd, size + (size & 1), SEEK_CUR);
    }
    close(fd);
}

static int waveopen(wavedev **ph, uint32_t num, const WAVEFORMATEX *wf, callback cb, uintptr_t inst, uint32_t flags, int in)
{
    wavedev *d;
    pthread_condattr_t ca;
    pthread_t t;
    if (num == 0xFFFFFFFFu)
        num = 0; /* WAVE_MAPPER: the default device */
    if (num >= (uint32_t)(in ? WIN_DEVS : WOUT_DEVS))
        return BADDEVICEID;
    if (!wf->nAvgBytesPerSec || !wf->nBlockAlign)
        return BADFORMAT;
    d = calloc(1, sizeof *d);
    if (!d)
        return NOMEM;
    pthread_mutex_init(&d->m, NULL);
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&d->c, &ca);
    pthread_condattr_destroy(&ca);
    d->in = in;
    d->running = !in;
    d->rate = wf->nAvgBytesPerSec;
    d->align = wf->nBlockAlign;
    d->volume = 0xFFFFFFFF;
    d->cb = (flags & CALLBACK_TYPEMASK) == CALLBACK_FUNCTION ? cb : NULL;
    d->inst = inst;
    d->fd = in ? -1 : datafile("waveout", num, 1);
    if (in)
        loadwav(d, num);
    if (pthread_create(&t, NULL, wavethread, d) != 0)
    {
        free(d->wav);
        free(d);
        return NOMEM;
    }
    pthread_detach(t);
    alive(d, 1, 0);
    *ph = d;
    return NOERROR;
}

static int wavequeue(wavedev *d, WAVEHDR *h)
{
    int i;
    if (!alive(d, 0, 0))
        return INVALHANDLE;
    pthread_mutex_lock(&d->m);
    for (i = 0; i < d->n && d->q[i] != h; i++)
        ;
    if (i == d->n && d->n < QMAX) /* a header still queued is not queued twice */
    {
        h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
        if (d->in)
            h->dwBytesRecorded = 0;
        d->q[d->n++] = h;
        pthread_cond_signal(&d->c);
    }
    pthread_mutex_unlock(&d->m);
    return NOERROR;
}

static int waverun(wavedev *d, int running)
{
    if (!alive(d, 0, 0))
        return INVALHANDLE;
    pthread_mutex_lock(&d->m);
    d->running = running;
    pthread_cond_signal(&d->c);
    pthread_mutex_unlock(&d->m);
    return NOERROR;
}

/* Returns every queued header as done, from the caller's thread, and starts the count anew. */
static int wavereset(wavedev *d)
{
    WAVEHDR *q[QMAX];
    int i, n;
    if (!alive(d, 0, 0))
        return INVALHANDLE;
    pthread_mutex_lock(&d->m);
    n = d->n;
    memcpy(q, d->q, n * sizeof *q);
    d->n = 0;
    d->off = d->pass = 0;
    d->total = 0;
    if (d->in)
        d->running = 0;
    for (i = 0; i < n; i++)
        done(d, q[i], 0);
    pthread_mutex_unlock(&d->m);
    return NOERROR;
}

static int waveclose(wavedev *d)
{
    if (!alive(d, 0, 1))
        return INVALHANDLE;
    pthread_mutex_lock(&d->m);
    d->closing = 1; /* the device's thread frees it */
    pthread_cond_signal(&d->c);
    pthread_mutex_unlock(&d->m);
    return NOERROR;
}

static int waveposition(wavedev *d, MMTIME *t)
{
    if (!alive(d, 0, 0))
        return INVALHANDLE;
    pthread_mutex_lock(&d->m);
    t->value = (uint32_t)(t->wType == TIME_SAMPLES ? d->total / d->align : d->total);
    if (t->wType != TIME_SAMPLES)
        t->wType = TIME_BYTES;
    pthread_mutex_unlock(&d->m);
    return NOERROR;
}

static int header(WAVEHDR *h, int prepared)
{
    h->dwFlags = prepared ? h->dwFlags | WHDR_PREPARED : h->dwFlags & ~WHDR_PREPARED;
    return NOERROR;
}

int waveOutGetNumDevs(void) { return WOUT_DEVS; }
int waveInGetNumDevs(void) { return WIN_DEVS; }

int waveOutGetDevCaps(uintptr_t num, void *wc, uint32_t size)
{
    if (num >= WOUT_DEVS)
        return BADDEVICEID;
    caps(wc, size, "Stand-in output", (int)num, 2, 0);
    return NOERROR;
}

int waveInGetDevCaps(uintptr_t num, void *wc, uint32_t size)
{
    if (num >= WIN_DEVS)
        return BADDEVICEID;
    caps(wc, size, "Stand-in input", (int)num, 2, 0);
    return NOERROR;
}

int waveOutOpen(wavedev **ph, uint32_t num, const WAVEFORMATEX *wf, callback cb, uintptr_t inst, uint32_t flags)
{
    return waveopen(ph, num, wf, cb, inst, flags, 0);
}

int waveInOpen(wavedev **ph, uint32_t num, const WAVEFORMATEX *wf, callback cb, uintptr_t inst, uint32_t flags)
{
    return waveopen(ph, num, wf, cb, inst, flags, 1);
}

int waveOutPrepareHeader(wavedev *d, WAVEHDR *h, uint32_t size) { return header(h, 1); }
int waveOutUnprepareHeader(wavedev *d, WAVEHDR *h, uint32_t size) { return header(h, 0); }
int waveInPrepareHeader(wavedev *d, WAVEHDR *h, uint32_t size) { return header(h, 1); }
int waveInUnprepareHeader(wavedev *d, WAVEHDR *h, uint32_t size) { return header(h, 0); }
int waveOutWrite(wavedev *d, WAVEHDR *h, uint32_t size) { return wavequeue(d, h); }
int waveInAddBuffer(wavedev *d, WAVEHDR *h, uint32_t size) { return wavequeue(d, h); }
int waveOutPause(wavedev *d) { return waverun(d, 0); }
int waveOutRestart(wavedev *d) { return waverun(d, 1); }
int waveInStart(wavedev *d) { return waverun(d, 1); }
int waveInStop(wavedev *d) { return waverun(d, 0); }
int waveOutReset(wavedev *d) { return wavereset(d); }
int waveInReset(wavedev *d) { return wavereset(d); }
int waveOutClose(wavedev *d) { return waveclose(d); }
int waveInClose(wavedev *d) { return waveclose(d); }
int waveOutGetPosition(wavedev *d, MMTIME *t, uint32_t size) { return waveposition(d, t); }
int waveInGetPosition(wavedev *d, MMTIME *t, uint32_t size) { return waveposition(d, t); }

int waveOutSetVolume(wavedev *d, uint32_t volume)
{
    d->volume = volume;
    return NOERROR;
}

int waveOutGetVolume(wavedev *d, uint32_t *volume)
{
    *volume = d->volume;
    return NOERROR;
}

/* ---------- MIDI ---------- */

typedef struct
{
    int num, started, fd;
    callback cb;
    uintptr_t inst;
    struct timespec t0;
} midiport;

static pthread_mutex_t midi_m = PTHREAD_MUTEX_INITIALIZER;
static midiport *midi_in[MIDI_DEVS];
static struct { midiport *to; int num; uint32_t msg; } midi_q[QMAX];
static int midi_n, midi_thread_up;

/* Hands each message sent to an output on to the open, started input of the same number. It ends
   when none is left, as a thread that has called into Mono holds up the unloading of its domain. */
static void *midithread(void *arg)
{
    pthread_mutex_lock(&midi_m);
    while (midi_n)
    {
        midiport *to = midi_q[0].to;
        uint32_t msg = midi_q[0].msg;
        int live = midi_in[midi_q[0].num] == to && to->started && to->cb; /* still open, started */
        struct timespec now;
        call c;
        memmove(midi_q, midi_q + 1, --midi_n * sizeof *midi_q);
        if (!live)
            continue;
        clock_gettime(CLOCK_MONOTONIC, &now);
        c = (call){ to->cb, to, MM_MIM_DATA, to->inst, msg,
                    (now.tv_sec - to->t0.tv_sec) * 1000 + (now.tv_nsec - to->t0.tv_nsec) / 1000000 };
        pthread_mutex_unlock(&midi_m);
        callout(c, 0);
        pthread_mutex_lock(&midi_m);
    }
    midi_thread_up = 0;
    pthread_mutex_unlock(&midi_m);
    return arg;
}

int midiInGetNumDevs(void) { return MIDI_DEVS; }
int midiOutGetNumDevs(void) { return MIDI_DEVS; }

int midiInGetDevCaps(uintptr_t num, void *mc, uint32_t size)
{
    if (num >= MIDI_DEVS)
        return BADDEVICEID;
    caps(mc, size < 40 ? size : 40, "Stand-in MIDI in", (int)num, 0, 1); /* MIDIINCAPSA ends in dwSupport at 40 */
    return NOERROR;
}

int midiOutGetDevCaps(uintptr_t num, void *mc, uint32_t size)
{
    if (num >= MIDI_DEVS)
        return BADDEVICEID;
    caps(mc, size, "Stand-in MIDI out", (int)num, 0, 1);
    return NOERROR;
}

int midiInOpen(midiport **ph, uint32_t num, callback cb, uintptr_t inst, uint32_t flags)
{
    midiport *p;
    if (num >= MIDI_DEVS)
        return BADDEVICEID;
    pthread_mutex_lock(&midi_m);
    p = midi_in[num] ? NULL : calloc(1, sizeof *p);
    if (p)
    {
        p->num = num;
        p->cb = (flags & CALLBACK_TYPEMASK) == CALLBACK_FUNCTION ? cb : NULL;
        p->inst = inst;
        midi_in[num] = p;
        *ph = p;
    }
    pthread_mutex_unlock(&midi_m);
    return p ? NOERROR : ALLOCATED;
}

static int midistart(midiport *p, int started)
{
    pthread_mutex_lock(&midi_m);
    p->started = started;
    clock_gettime(CLOCK_MONOTONIC, &p->t0);
    pthread_mutex_unlock(&midi_m);
    return NOERROR;
}

int midiInStart(midiport *p) { return midistart(p, 1); }
int midiInStop(midiport *p) { return midistart(p, 0); }

int midiInClose(midiport *p)
{
    pthread_mutex_lock(&midi_m);
    midi_in[p->num] = NULL;
    pthread_mutex_unlock(&midi_m);
    free(p);
    return NOERROR;
}

int midiOutOpen(midiport **ph, uint32_t num, callback cb, uintptr_t inst, uint32_t flags)
{
    midiport *p;
    if (num >= MIDI_DEVS)
        return BADDEVICEID;
    p = calloc(1, sizeof *p);
    if (!p)
        return NOMEM;
    p->num = num;
    p->fd = datafile("midiout", num, 2);
    *ph = p;
    return NOERROR;
}

int midiOutShortMsg(midiport *p, uint32_t msg)
{
    char line[16];
    int len = snprintf(line, sizeof line, "%06X\n", msg & 0xFFFFFF);
    if (p->fd >= 0 && write(p->fd, line, len) < 0)
        perror("winapi stand-in: midiout");
    pthread_mutex_lock(&midi_m);
    if (midi_in[p->num] && midi_in[p->num]->started && midi_n < QMAX)
    {
        pthread_t t;
        midi_q[midi_n].to = midi_in[p->num];
        midi_q[midi_n].num = p->num;
        midi_q[midi_n++].msg = msg;
        if (!midi_thread_up && pthread_create(&t, NULL, midithread, NULL) == 0)
        {
            pthread_detach(t);
            midi_thread_up = 1;
        }
    }
    pthread_mutex_unlock(&midi_m);
    return NOERROR;
}

int midiOutClose(midiport *p)
{
    if (!p)
        return 5; /* MMSYSERR_INVALHANDLE: the LTC reader closes a MIDI out it never opened */
    if (p->fd >= 0)
        close(p->fd);
    free(p);
    return NOERROR;
}

/* ---------- msacm32: MPEG layer 3 to 16-bit PCM for NAudio's AcmMp3FrameDecompressor ---------- */

typedef struct
{
    uint32_t cbStruct, fdwStatus;
    uintptr_t dwUser;
    unsigned char *pbSrc;
    uint32_t cbSrcLength, cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    unsigned char *pbDst;
    uint32_t cbDstLength, cbDstLengthUsed;
    uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct
{
    mpg123_handle *mh;
    uint32_t srcrate, dstrate, slack;
} acmstream;

enum { WAVE_FORMAT_PCM = 1, WAVE_FORMAT_MPEGLAYER3 = 0x55, ACM_STREAMOPENF_QUERY = 1 };
enum { ACM_STREAMSIZEF_DESTINATION = 1, ACM_STREAMCONVERTF_START = 0x10 };
enum { ACMSTREAMHEADER_STATUSF_DONE = 0x10000, ACMSTREAMHEADER_STATUSF_PREPARED = 0x20000 };

int acmFormatSuggest(void *driver, const WAVEFORMATEX *src, WAVEFORMATEX *dst, uint32_t size, uint32_t flags)
{
    if (src->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || size < 16)
        return ACM_NOTPOSSIBLE;
    dst->wFormatTag = WAVE_FORMAT_PCM;
    dst->nChannels = src->nChannels;
    dst->nSamplesPerSec = src->nSamplesPerSec;
    dst->wBitsPerSample = 16;
    dst->nBlockAlign = 2 * src->nChannels;
    dst->nAvgBytesPerSec = dst->nBlockAlign * src->nSamplesPerSec;
    if (size >= sizeof *dst)
        dst->cbSize = 0;
    return NOERROR;
}

int acmStreamOpen(acmstream **ph, void *driver, const WAVEFORMATEX *src, const WAVEFORMATEX *dst, void *filter,
                  uintptr_t cb, uintptr_t inst, uint32_t flags)
{
    acmstream *a;
    if (src->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || dst->wFormatTag != WAVE_FORMAT_PCM || dst->wBitsPerSample != 16)
        return ACM_NOTPOSSIBLE;
    if (flags & ACM_STREAMOPENF_QUERY)
        return NOERROR;
    a = calloc(1, sizeof *a);
    if (!a)
        return NOMEM;
    mpg123_init();
    a->mh = mpg123_new(NULL, NULL);
    if (!a->mh)
    {
        free(a);
        return NOMEM;
    }
    /* NAudio feeds one whole frame per call: decode it at once, keep every sample (no gapless
       trimming, as a Windows codec does) and give out exactly the format that was agreed. */
    mpg123_param(a->mh, MPG123_ADD_FLAGS, MPG123_NO_READAHEAD | MPG123_QUIET, 0);
    mpg123_param(a->mh, MPG123_REMOVE_FLAGS, MPG123_GAPLESS, 0);
    mpg123_format_none(a->mh);
    mpg123_format(a->mh, dst->nSamplesPerSec, dst->nChannels == 1 ? MPG123_MONO : MPG123_STEREO, MPG123_ENC_SIGNED_16);
    mpg123_open_feed(a->mh);
    a->srcrate = src->nAvgBytesPerSec ? src->nAvgBytesPerSec : 1000;
    a->dstrate = dst->nAvgBytesPerSec;
    a->slack = 2 * 1152 * dst->nBlockAlign;
    *ph = a;
    return NOERROR;
}

int acmStreamSize(acmstream *a, uint32_t input, uint32_t *output, uint32_t flags)
{
    if (flags & ACM_STREAMSIZEF_DESTINATION)
        *output = (uint32_t)((uint64_t)input * a->srcrate / a->dstrate);
    else
        *output = (uint32_t)((uint64_t)input * a->dstrate / a->srcrate) + a->slack;
    return NOERROR;
}

int acmStreamPrepareHeader(acmstream *a, ACMSTREAMHEADER *h, uint32_t flags)
{
    h->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return NOERROR;
}

int acmStreamUnprepareHeader(acmstream *a, ACMSTREAMHEADER *h, uint32_t flags)
{
    h->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return NOERROR;
}

int acmStreamConvert(acmstream *a, ACMSTREAMHEADER *h, uint32_t flags)
{
    size_t got = 0, part;
    int r;
    if (flags & ACM_STREAMCONVERTF_START) /* a new start (after a seek) drops what came before */
        mpg123_open_feed(a->mh);
    r = mpg123_feed(a->mh, h->pbSrc, h->cbSrcLength);
    while ((r == MPG123_OK || r == MPG123_NEW_FORMAT) && got < h->cbDstLength)
    {
        r = mpg123_read(a->mh, h->pbDst + got, h->cbDstLength - got, &part);
        got += part;
    }
    h->cbSrcLengthUsed = h->cbSrcLength;
    h->cbDstLengthUsed = (uint32_t)got;
    h->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return NOERROR;
}

int acmStreamClose(acmstream *a, uint32_t flags)
{
    mpg123_delete(a->mh);
    free(a);
    return NOERROR;
}

/* ---------- user32 and kernel32 ---------- */

int HideCaret(void *window) { return 1; }
int ShowCaret(void *window) { return 1; }
void RtlZeroMemory(void *dst, int length) { memset(dst, 0, length); }
