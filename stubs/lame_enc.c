/* Stand-in for lame_enc.dll: the BladeEnc functions that src/LameMP3Encoder/Lame.cs declares,
 * handing on to libmp3lame. */
#include <stdint.h>
#include <lame/lame.h>

#pragma pack(push, 1)
typedef struct {
	uint32_t dwConfig;
	uint32_t dwSampleRate;
	uint8_t byMode;
	uint16_t wBitrate;
	int32_t bPrivate, bCRC, bCopyright, bOriginal;
} BE_CONFIG;
#pragma pack(pop)

#define BE_CONFIG_MP3 0
#define BE_MP3_MODE_MONO 3
#define BE_ERR_SUCCESSFUL 0
#define BE_ERR_INVALID_FORMAT 1
#define BE_ERR_INVALID_HANDLE 3

/* BladeEnc handles are 32 bits wide: stream N is streams[N - 1]. */
static lame_t streams[64];

static lame_t stream(uint32_t h)
{
	return h >= 1 && h <= 64 ? streams[h - 1] : NULL;
}

uint32_t beInitStream(BE_CONFIG *config, uint32_t *samples, uint32_t *bufferSize, uint32_t *handle)
{
	uint32_t h;
	lame_t gf;
	if (config->dwConfig != BE_CONFIG_MP3)
		return BE_ERR_INVALID_FORMAT;
	for (h = 1; stream(h); h++)
		;
	if (h > 64 || !(gf = lame_init()))
		return BE_ERR_INVALID_HANDLE;
	lame_set_in_samplerate(gf, config->dwSampleRate);
	lame_set_num_channels(gf, config->byMode == BE_MP3_MODE_MONO ? 1 : 2);
	lame_set_mode(gf, (MPEG_mode)config->byMode);
	lame_set_brate(gf, config->wBitrate);
	lame_set_bWriteVbrTag(gf, 0);
	if (lame_init_params(gf) < 0) {
		lame_close(gf);
		return BE_ERR_INVALID_FORMAT;
	}
	streams[h - 1] = gf;
	*handle = h;
	*samples = lame_get_framesize(gf) * lame_get_num_channels(gf);
	*bufferSize = *samples * 5 / 4 + 7200;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beEncodeChunk(uint32_t h, uint32_t nSamples, int16_t *pcm, unsigned char *out, uint32_t *outBytes)
{
	lame_t gf = stream(h);
	int n;
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	if (lame_get_num_channels(gf) == 1)
		n = lame_encode_buffer(gf, pcm, pcm, nSamples, out, 0);
	else
		n = lame_encode_buffer_interleaved(gf, pcm, nSamples / 2, out, 0);
	*outBytes = n < 0 ? 0 : n;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beDeinitStream(uint32_t h, unsigned char *out, uint32_t *outBytes)
{
	lame_t gf = stream(h);
	int n;
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	n = lame_encode_flush(gf, out, 0);
	*outBytes = n < 0 ? 0 : n;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beCloseStream(uint32_t h)
{
	lame_t gf = stream(h);
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	lame_close(gf);
	streams[h - 1] = NULL;
	return BE_ERR_SUCCESSFUL;
}
