/* Stand-in for winmm.dll: the functions that src/WinMMNaitive/WinMM.cs and
 * src/Timer/PerformanceCounter.cs declare. Its devices are files in the working directory:
 *   MIDI In N  (N = 0, 1): reads each line appended to midi-in-N.txt after midiInStart
 *   MIDI Out N (N = 0, 1): appends each message to midi-out-N.txt
 *   Wave In 0:  records from wave-in-0.raw (raw PCM in the opened format), silence past its end
 *   Wave Out 0: appends each buffer to wave-out-0.raw
 * A MIDI line is one message as hex bytes, e.g. "90 3C 64"; a line starting with F0 is a SysEx.
 * Callbacks (CALLBACK_FUNCTION) come from a thread of the stand-in's own. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define MMSYSERR_BADDEVICEID 2
#define WIM_DATA 0x3C0
#define WOM_DONE 0x3BD
#define MIM_DATA 0x3C3
#define MIM_LONGDATA 0x3C4
#define HDR_DONE 1
#define HDR_PREPARED 2
#define QUEUE 1024

/* The fields that MIDIHDR and WAVEHDR share at the same offsets. */
typedef struct {
	unsigned char *lpData;
	uint32_t dwBufferLength, dwBytesRecorded;
	uintptr_t dwUser;
	uint32_t dwFlags;
} HDR;

/* The fields that the four CAPS structures share. */
typedef struct {
	uint16_t wMid, wPid;
	uint32_t vDriverVersion;
	char szPname[32];
} CAPS;

typedef void (*callback)(void *h, uint32_t msg, uintptr_t instance, uintptr_t p1, uintptr_t p2);

typedef struct {
	unsigned id;
	callback cb;
	uintptr_t instance;
	uint32_t bytesPerSec;
	pthread_mutex_t lock;
	pthread_cond_t cond;
	HDR *queue[QUEUE];
	unsigned head, tail;
	int running, started;
	pthread_t thread;
	struct timespec start;
} device;

int timeBeginPeriod(uint32_t period) { return 0; }

static int caps(CAPS *c, uint32_t id, uint32_t count, const char *kind)
{
	if (id >= count)
		return MMSYSERR_BADDEVICEID;
	snprintf(c->szPname, sizeof c->szPname, "Stand-in %s %u", kind, id);
	return 0;
}

static int open_device(device **h, uint32_t id, uint32_t count, callback cb, uintptr_t instance)
{
	device *d;
	if (id >= count)
		return MMSYSERR_BADDEVICEID;
	d = calloc(1, sizeof *d);
	d->id = id;
	d->cb = cb;
	d->instance = instance;
	pthread_mutex_init(&d->lock, NULL);
	pthread_cond_init(&d->cond, NULL);
	*h = d;
	return 0;
}

static int start(device *d, void *(*proc)(void *))
{
	clock_gettime(CLOCK_MONOTONIC, &d->start);
	d->running = d->started = 1;
	pthread_create(&d->thread, NULL, proc, d);
	return 0;
}

static int stop(device *d)
{
	pthread_mutex_lock(&d->lock);
	d->running = 0;
	pthread_cond_broadcast(&d->cond);
	pthread_mutex_unlock(&d->lock);
	if (d->started)
		pthread_join(d->thread, NULL);
	d->started = 0;
	return 0;
}

static int close_device(device *d)
{
	stop(d);
	free(d);
	return 0;
}

static int add(device *d, HDR *h)
{
	pthread_mutex_lock(&d->lock);
	h->dwFlags &= ~HDR_DONE;
	d->queue[d->tail++ % QUEUE] = h;
	pthread_cond_signal(&d->cond);
	pthread_mutex_unlock(&d->lock);
	return 0;
}

/* The oldest queued buffer, waiting for one; NULL once the device stops. */
static HDR *next(device *d)
{
	HDR *h = NULL;
	pthread_mutex_lock(&d->lock);
	while (d->running && d->head == d->tail)
		pthread_cond_wait(&d->cond, &d->lock);
	if (d->running)
		h = d->queue[d->head++ % QUEUE];
	pthread_mutex_unlock(&d->lock);
	return h;
}

static void done(device *d, HDR *h, uint32_t msg, uintptr_t p2)
{
	h->dwFlags |= HDR_DONE;
	d->cb(d, msg, d->instance, (uintptr_t)h, p2);
}

static int prepare(void *d, HDR *h, int size) { h->dwFlags |= HDR_PREPARED; return 0; }
static int unprepare(void *d, HDR *h, int size) { h->dwFlags &= ~HDR_PREPARED; return 0; }

static uintptr_t ms_since(struct timespec *t)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (now.tv_sec - t->tv_sec) * 1000 + (now.tv_nsec - t->tv_nsec) / 1000000;
}

/* MIDI In */

static void midi_in_line(device *d, const char *line)
{
	unsigned char msg[2048];
	unsigned n = 0, i, k;
	uintptr_t t = ms_since(&d->start), packed = 0;
	char *end;
	unsigned long b;
	while (n < sizeof msg && (b = strtoul(line, &end, 16), end != line)) {
		msg[n++] = (unsigned char)b;
		line = end;
	}
	if (n == 0)
		return;
	if (msg[0] != 0xF0) {
		for (i = 0; i < n && i < 4; i++)
			packed |= (uintptr_t)msg[i] << (8 * i);
		d->cb(d, MIM_DATA, d->instance, packed, t);
		return;
	}
	for (i = 0; i < n; i += k) {
		HDR *h = next(d);
		if (!h)
			return;
		k = n - i < h->dwBufferLength ? n - i : h->dwBufferLength;
		memcpy(h->lpData, msg + i, k);
		h->dwBytesRecorded = k;
		done(d, h, MIM_LONGDATA, t);
	}
}

static void *midi_in(void *arg)
{
	device *d = arg;
	char name[32], line[8192];
	long pos = 0;
	struct stat st;
	FILE *f;
	snprintf(name, sizeof name, "midi-in-%u.txt", d->id);
	if (stat(name, &st) == 0)
		pos = st.st_size;
	while (d->running) {
		if ((f = fopen(name, "r"))) {
			fseek(f, pos, SEEK_SET);
			while (d->running && fgets(line, sizeof line, f) && strchr(line, '\n')) {
				pos = ftell(f);
				midi_in_line(d, line);
			}
			fclose(f);
		}
		usleep(2000);
	}
	return NULL;
}

uint32_t midiInGetNumDevs(void) { return 2; }
int midiInGetDevCaps(uint32_t id, CAPS *c, int size) { return caps(c, id, 2, "MIDI In"); }
int midiInOpen(device **h, uint32_t id, callback cb, uintptr_t instance, uint32_t flags) { return open_device(h, id, 2, cb, instance); }
int midiInPrepareHeader(device *d, HDR *h, int size) { return prepare(d, h, size); }
int midiInAddBuffer(device *d, HDR *h, int size) { return add(d, h); }
int midiInStart(device *d) { return start(d, midi_in); }
int midiInReset(device *d) { return stop(d); }
int midiInClose(device *d) { return close_device(d); }

/* MIDI Out */

static void midi_out_line(device *d, const unsigned char *msg, unsigned n)
{
	char name[32];
	unsigned i;
	FILE *f;
	snprintf(name, sizeof name, "midi-out-%u.txt", d->id);
	if (!(f = fopen(name, "a")))
		return;
	for (i = 0; i < n; i++)
		fprintf(f, i ? " %02X" : "%02X", msg[i]);
	fputc('\n', f);
	fclose(f);
}

/* The bytes that a message with this status byte takes. */
static unsigned midi_length(unsigned char status)
{
	if (status < 0xC0 || (status >= 0xE0 && status < 0xF0) || status == 0xF2)
		return 3;
	if (status < 0xE0 || status == 0xF1 || status == 0xF3)
		return 2;
	return 1;
}

uint32_t midiOutGetNumDevs(void) { return 2; }
int midiOutGetDevCaps(uint32_t id, CAPS *c, int size) { return caps(c, id, 2, "MIDI Out"); }
int midiOutOpen(device **h, uint32_t id, uintptr_t cb, uintptr_t instance, uint32_t flags) { return open_device(h, id, 2, NULL, instance); }
int midiOutPrepareHeader(device *d, HDR *h, int size) { return prepare(d, h, size); }
int midiOutUnprepareHeader(device *d, HDR *h, int size) { return unprepare(d, h, size); }
int midiOutClose(device *d) { return close_device(d); }

int midiOutShortMsg(device *d, uint32_t msg)
{
	unsigned char b[4] = { msg, msg >> 8, msg >> 16, msg >> 24 };
	midi_out_line(d, b, midi_length(b[0]));
	return 0;
}

int midiOutLongMsg(device *d, HDR *h, int size)
{
	midi_out_line(d, h->lpData, h->dwBufferLength);
	h->dwFlags |= HDR_DONE;
	return 0;
}

/* Wave In / Out */

#pragma pack(push, 1)
typedef struct {
	uint16_t wFormatTag, nChannels;
	uint32_t nSamplesPerSec, nAvgBytesPerSec;
	uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

static void *wave_in(void *arg)
{
	device *d = arg;
	uint64_t bytes = 0, ns;
	struct timespec due;
	FILE *f = NULL;
	HDR *h;
	while ((h = next(d))) {
		size_t n = 0;
		if (f || (f = fopen("wave-in-0.raw", "rb")))
			n = fread(h->lpData, 1, h->dwBufferLength, f);
		memset(h->lpData + n, 0, h->dwBufferLength - n);
		/* A buffer comes back once its play time has passed, as from a real device. */
		bytes += h->dwBufferLength;
		ns = d->start.tv_nsec + bytes * 1000000000u / d->bytesPerSec;
		due.tv_sec = d->start.tv_sec + ns / 1000000000u;
		due.tv_nsec = ns % 1000000000u;
		clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &due, NULL);
		h->dwBytesRecorded = h->dwBufferLength;
		done(d, h, WIM_DATA, 0);
	}
	if (f)
		fclose(f);
	return NULL;
}

static void *wave_out(void *arg)
{
	device *d = arg;
	HDR *h;
	FILE *f;
	while ((h = next(d))) {
		if ((f = fopen("wave-out-0.raw", "ab"))) {
			fwrite(h->lpData, 1, h->dwBufferLength, f);
			fclose(f);
		}
		done(d, h, WOM_DONE, 0);
	}
	return NULL;
}

static int open_wave(device **h, uint32_t id, WAVEFORMATEX *format, callback cb, uintptr_t instance)
{
	int r = open_device(h, id, 1, cb, instance);
	if (r == 0)
		(*h)->bytesPerSec = format->nAvgBytesPerSec;
	return r;
}

uint32_t waveInGetNumDevs(void) { return 1; }
int waveInGetDevCaps(uint32_t id, CAPS *c, int size) { return caps(c, id, 1, "Wave In"); }
int waveInOpen(device **h, uint32_t id, WAVEFORMATEX *format, callback cb, uintptr_t instance, uint32_t flags) { return open_wave(h, id, format, cb, instance); }
int waveInPrepareHeader(device *d, HDR *h, int size) { return prepare(d, h, size); }
int waveInAddBuffer(device *d, HDR *h, int size) { return add(d, h); }
int waveInStart(device *d) { return start(d, wave_in); }
int waveInReset(device *d) { return stop(d); }
int waveInClose(device *d) { return close_device(d); }

uint32_t waveOutGetNumDevs(void) { return 1; }
int waveOutGetDevCaps(uint32_t id, CAPS *c, int size) { return caps(c, id, 1, "Wave Out"); }
int waveOutPrepareHeader(device *d, HDR *h, int size) { return prepare(d, h, size); }
int waveOutWrite(device *d, HDR *h, int size) { return add(d, h); }
int waveOutUnprepareHeader(device *d, HDR *h, int size) { return unprepare(d, h, size); }
int waveOutReset(device *d) { return 0; }
int waveOutClose(device *d) { return close_device(d); }

int waveOutOpen(device **h, uint32_t id, WAVEFORMATEX *format, callback cb, uintptr_t instance, uint32_t flags)
{
	int r = open_wave(h, id, format, cb, instance);
	if (r == 0)
		start(*h, wave_out);
	return r;
}
