/*
 * Wraps a lame_enc stream that turns 16-bit PCM byte arrays into MP3 bytes. Open configures and
 * starts a stream, Encode feeds it in chunks no larger than the size the library reported, and
 * Close finalizes and releases it. The handle, chunk size and output buffer are shared between
 * these calls, so Encode is only valid between Open and Close.
 */
using System;
using System.IO;

namespace LameMP3Encoder
{
	/// <summary>
	/// 16bit PCM を MP3 にするエンコーダーです
	/// </summary>
	public class LameEncoder
	{
		uint Stream;
		bool Opened = false;
		/// <summary>
		/// Samples per chunk across all channels, as returned by beInitStream; Encode multiplies it
		/// by two to get bytes.
		/// </summary>
		uint Samples;
		byte[] OutputBuffer;

		static void Init(int SampleRate, int Channels, int Kbps, out uint Samples, out uint BufferSize, out uint Stream)
		{
			Lame.BE_CONFIG Config = new Lame.BE_CONFIG()
			{
				dwConfig = Lame.BE_CONFIG_MP3,
				dwSampleRate = (uint)SampleRate,
				byMode = Channels == 1 ? Lame.BE_MP3_MODE_MONO : Lame.BE_MP3_MODE_STEREO,
				wBitrate = (ushort)Kbps
			};
			// A nonzero result throws with the library's code, so the out values are only used
			// after success.
			uint Result = Lame.beInitStream(ref Config, out Samples, out BufferSize, out Stream);
			if (Result != Lame.BE_ERR_SUCCESSFUL)
				throw new Exception("エンコーダーが開けませんでした。(" + Result + ")");
		}

		/// <summary>
		/// beInitStream が返す1チャンクあたりのサンプル数（全チャンネル分）です
		/// </summary>
		public static uint GetSamplesPerChunk(int SampleRate, int Channels, int Kbps)
		{
			uint Samples, BufferSize, Stream;
			// A stream is opened only to learn the chunk size, and it is closed at once without
			// being encoded into.
			Init(SampleRate, Channels, Kbps, out Samples, out BufferSize, out Stream);
			Lame.beCloseStream(Stream);
			return Samples;
		}

		public void Open(int SampleRate, int Channels, int Kbps)
		{
			// Reopening first finalizes any previous stream, so one instance never holds two
			// handles.
			Close();

			uint BufferSize;
			Init(SampleRate, Channels, Kbps, out Samples, out BufferSize, out Stream);
			OutputBuffer = new byte[BufferSize];
			Opened = true;
		}

		/// <summary>
		/// PCM を渡し、今までにできた MP3 を返します（フレームがまだできていなければ空）
		/// </summary>
		public byte[] Encode(byte[] pcm16)
		{
			if (!Opened) throw new InvalidOperationException("開いてないんだけど！");

			MemoryStream Result = new MemoryStream();
			// 1回に渡せるのは1チャンク分まで
			for (int pos = 0; pos < pcm16.Length; pos += (int)Samples * 2)
			{
				// With Samples at 2304, a 10000-byte input yields chunks of 4608, 4608 and 784
				// bytes. An empty input yields no chunks and an empty result.
				byte[] Chunk = new byte[Math.Min(Samples * 2, pcm16.Length - pos)];
				Array.Copy(pcm16, pos, Chunk, 0, Chunk.Length);

				uint Output;
				Lame.beEncodeChunk(Stream, (uint)Chunk.Length / 2, Chunk, OutputBuffer, out Output);
				Result.Write(OutputBuffer, 0, (int)Output);
			}
			return Result.ToArray();
		}

		/// <summary>
		/// ストリームを閉じます
		/// </summary>
		public void Close()
		{
			if (!Opened) return;

			uint Output;
			Lame.beDeinitStream(Stream, OutputBuffer, out Output);
			Lame.beCloseStream(Stream);
			Opened = false;
		}
	}
}
