/* Stand-in for msacm32.dll: the ACM stream functions that src/WinMMNaitive/WinMM.cs declares,
 * converting MPEG Layer 3 to 16-bit PCM by handing on to libmpg123 in feed mode. */
#include <stdint.h>
#include <stdlib.h>
#include <mpg123.h>

#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55
#define ACMERR_NOTPOSSIBLE 512
#define ACM_STREAMSIZEF_DESTINATION 1
#define ACMSTREAMHEADER_STATUSF_DONE 0x10000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x20000

#pragma pack(push, 1)
typedef struct {
	uint16_t wFormatTag, nChannels;
	uint32_t nSamplesPerSec, nAvgBytesPerSec;
	uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
	uint32_t cbStruct, fdwStatus;
	uintptr_t dwUser;
	unsigned char *pbSrc;
	uint32_t cbSrcLength, cbSrcLengthUsed;
	uintptr_t dwSrcUser;
	unsigned char *pbDst;
	uint32_t cbDstLength, cbDstLengthUsed;
	uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct {
	mpg123_handle *mh;
	uint32_t srcAvg, dstAvg;
} stream;

int acmFormatSuggest(void *had, WAVEFORMATEX *src, WAVEFORMATEX *dst, uint32_t cbDst, uint32_t flags)
{
	if (src->wFormatTag != WAVE_FORMAT_MPEGLAYER3)
		return ACMERR_NOTPOSSIBLE;
	dst->wFormatTag = WAVE_FORMAT_PCM;
	dst->nChannels = src->nChannels;
	dst->nSamplesPerSec = src->nSamplesPerSec;
	dst->wBitsPerSample = 16;
	dst->nBlockAlign = dst->nChannels * 2;
	dst->nAvgBytesPerSec = dst->nSamplesPerSec * dst->nBlockAlign;
	dst->cbSize = 0;
	return 0;
}

int acmStreamOpen(stream **phas, void *had, WAVEFORMATEX *src, WAVEFORMATEX *dst, void *filter,
		void *callback, void *instance, uint32_t flags)
{
	stream *s;
	if (src->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || dst->wFormatTag != WAVE_FORMAT_PCM || dst->wBitsPerSample != 16)
		return ACMERR_NOTPOSSIBLE;
	mpg123_init();
	s = calloc(1, sizeof *s);
	s->mh = mpg123_new(NULL, NULL);
	s->srcAvg = src->nAvgBytesPerSec;
	s->dstAvg = dst->nAvgBytesPerSec;
	mpg123_param(s->mh, MPG123_ADD_FLAGS, MPG123_QUIET, 0);
	mpg123_format_none(s->mh);
	mpg123_format(s->mh, dst->nSamplesPerSec, dst->nChannels, MPG123_ENC_SIGNED_16);
	mpg123_open_feed(s->mh);
	*phas = s;
	return 0;
}

int acmStreamSize(stream *s, uint32_t cbInput, uint32_t *out, uint32_t flags)
{
	if (flags & ACM_STREAMSIZEF_DESTINATION)
		*out = (uint64_t)cbInput * s->srcAvg / s->dstAvg;
	else
		*out = (uint64_t)cbInput * s->dstAvg / s->srcAvg;
	return 0;
}

int acmStreamPrepareHeader(stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	h->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
	return 0;
}

/* All source bytes go into libmpg123's own buffer; what does not fit in pbDst stays there for
 * the next call. */
int acmStreamConvert(stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	size_t done, total = 0;
	int r;
	if (h->cbSrcLength)
		mpg123_feed(s->mh, h->pbSrc, h->cbSrcLength);
	do {
		done = 0;
		r = mpg123_read(s->mh, h->pbDst + total, h->cbDstLength - total, &done);
		total += done;
	} while (total < h->cbDstLength && (r == MPG123_NEW_FORMAT || (r == MPG123_OK && done)));
	h->cbSrcLengthUsed = h->cbSrcLength;
	h->cbDstLengthUsed = total;
	h->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
	return 0;
}

int acmStreamUnprepareHeader(stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	h->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
	return 0;
}

int acmStreamClose(stream *s)
{
	mpg123_delete(s->mh);
	free(s);
	return 0;
}
