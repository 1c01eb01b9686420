/*
 * Declares the BladeEnc-style entry points of lame_enc.dll and the configuration block passed to
 * beInitStream. LameEncoder calls them in the order init, encode chunks, deinit, close.
 */
using System;
using System.Runtime.InteropServices;

namespace LameMP3Encoder
{
	/// <summary>
	/// lame_enc.dll（BladeEnc 形式のAPI）の宣言です
	/// </summary>
	public static class Lame
	{
		public const uint BE_CONFIG_MP3 = 0;
		public const uint BE_ERR_SUCCESSFUL = 0;
		public const byte BE_MP3_MODE_STEREO = 0;
		public const byte BE_MP3_MODE_MONO = 3;

		/// <summary>
		/// BE_CONFIG（MP3 形式）
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BE_CONFIG
		{
			/// <summary>
			/// Pack = 1 keeps these fields byte-adjacent, so the one-byte byMode is followed
			/// directly by wBitrate with no padding.
			/// </summary>
			public uint dwConfig;
			public uint dwSampleRate;
			public byte byMode;
			public ushort wBitrate;
			public int bPrivate;
			public int bCRC;
			public int bCopyright;
			public int bOriginal;
		}

		[DllImport("lame_enc.dll")]
		public static extern uint beInitStream(ref BE_CONFIG pbeConfig, out uint dwSamples, out uint dwBufferSize, out uint phbeStream);
		[DllImport("lame_enc.dll")]
		public static extern uint beEncodeChunk(uint hbeStream, uint nSamples, byte[] pSamples, byte[] pOutput, out uint pdwOutput);
		[DllImport("lame_enc.dll")]
		public static extern uint beDeinitStream(uint hbeStream, byte[] pOutput, out uint pdwOutput);
		[DllImport("lame_enc.dll")]
		public static extern uint beCloseStream(uint hbeStream);

		/// <summary>
		/// lame_enc.dll が呼び出せるときに true です
		/// </summary>
		public static bool Available
		{
			get
			{
				try
				{
					// PrelinkAll resolves every DllImport of this class up front. A missing DLL or
					// entry point therefore throws here and yields false, rather than failing at
					// the first real call.
					Marshal.PrelinkAll(typeof(Lame));
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
	}
}
