/*
 * Declares the winmm.dll MIDI and wave device functions and the msacm32.dll stream conversion
 * functions, with the structures they read and write laid out in their native form. Devices are
 * opened through a handle out-parameter. Buffers are described by an unmanaged header that is
 * prepared before use and unprepared after. Results are MMRESULT codes compared with
 * MMSYSERR_NOERROR. The header sizes are computed once here, so callers pass the same size the
 * marshaller uses.
 */
using System;
using System.Runtime.InteropServices;

namespace WinMMNaitive
{
	/// <summary>
	/// winmm.dll と msacm32.dll の宣言です
	/// </summary>
	public static class WinMM
	{
		/// <summary>
		/// Values the driver passes as wMsg to the callback delegates below: MIM_ for MIDI input
		/// short and long data, WIM_DATA for a filled input buffer, and WOM_DONE for a finished
		/// output buffer.
		/// </summary>
		public const uint MIM_DATA = 0x3C3;
		public const uint MIM_LONGDATA = 0x3C4;
		public const uint WIM_DATA = 0x3C0;
		public const uint WOM_DONE = 0x3BD;
		/// <summary>
		/// Open flags: CALLBACK_NULL asks for no notification, and CALLBACK_FUNCTION makes the
		/// driver call the delegate passed as dwCallback.
		/// </summary>
		public const uint CALLBACK_NULL = 0;
		public const uint CALLBACK_FUNCTION = 0x30000;
		public const int MMSYSERR_NOERROR = 0;
		/// <summary>
		/// Returned by midiOutUnprepareHeader while the device is still using the buffer.
		/// </summary>
		public const int MIDIERR_STILLPLAYING = 65;

		/// <summary>
		/// The native side keeps only a function pointer to a delegate passed as a callback. The
		/// caller must hold a reference to it for as long as the device is open, or the driver may
		/// call a collected delegate.
		/// </summary>
		public delegate void MidiInProc(IntPtr hMidiIn, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2);
		public delegate void WaveInProc(IntPtr hWaveIn, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2);
		public delegate void WaveOutProc(IntPtr hWaveOut, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct MidiInCaps
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			/// <summary>
			/// The device name is read from a fixed 32-character ANSI field, and the marshaller
			/// stops at the first null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public uint dwSupport;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct MidiOutCaps
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public ushort wTechnology;
			public ushort wVoices;
			public ushort wNotes;
			public ushort wChannelMask;
			public uint dwSupport;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct WaveInCaps
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public uint dwFormats;
			public ushort wChannels;
			public ushort wReserved1;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct WaveOutCaps
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public uint dwFormats;
			public ushort wChannels;
			public ushort wReserved1;
			public uint dwSupport;
		}

		/// <summary>
		/// MIDIHDR
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MidiHeader
		{
			/// <summary>
			/// Same field order as MIDIHDR. Pointer-sized fields are IntPtr so the layout follows
			/// the process bitness.
			/// </summary>
			public IntPtr lpData;
			public uint dwBufferLength;
			public uint dwBytesRecorded;
			/// <summary>
			/// IntPtr here lets dwUser carry a GCHandle, such as the one MidiBuffer stores.
			/// </summary>
			public IntPtr dwUser;
			public uint dwFlags;
			public IntPtr lpNext;
			public IntPtr reserved;
			public uint dwOffset;
			/// <summary>
			/// ByValArray inlines eight pointer slots into the native struct, and MidiBuffer fills
			/// them from an eight-entry array.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public IntPtr[] dwReserved;
		}

		/// <summary>
		/// WAVEHDR
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WaveHeader
		{
			/// <summary>
			/// Same field order as WAVEHDR, with dwLoops between dwFlags and lpNext.
			/// </summary>
			public IntPtr lpData;
			public uint dwBufferLength;
			public uint dwBytesRecorded;
			public IntPtr dwUser;
			public uint dwFlags;
			public uint dwLoops;
			public IntPtr lpNext;
			public IntPtr reserved;
		}

		/// <summary>
		/// WAVEFORMATEX（PCM）
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct WaveFormatEx
		{
			/// <summary>
			/// Pack = 1 keeps the layout at its native 18 bytes (2+2+4+4+2+2+2); default packing
			/// would round the size up to 20.
			/// </summary>
			public ushort wFormatTag;
			public ushort nChannels;
			public uint nSamplesPerSec;
			public uint nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;
			public ushort cbSize;

			public WaveFormatEx(int SamplesPerSec, int BitsPerSample, int Channels)
			{
				wFormatTag = 1; // WAVE_FORMAT_PCM
				nChannels = (ushort)Channels;
				nSamplesPerSec = (uint)SamplesPerSec;
				wBitsPerSample = (ushort)BitsPerSample;
				// For 44100 Hz, 16 bits and 2 channels, nBlockAlign is 2*16/8 = 4 bytes per frame
				// and nAvgBytesPerSec is 44100*4 = 176400.
				nBlockAlign = (ushort)(Channels * BitsPerSample / 8);
				nAvgBytesPerSec = (uint)(SamplesPerSec * nBlockAlign);
				// A cbSize of 0 says no extra bytes follow the base format.
				cbSize = 0;
			}
		}

		/// <summary>
		/// MPEGLAYER3WAVEFORMAT
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct MPEGLayer3WaveFormat
		{
			/// <summary>
			/// Extends the 18-byte base with five more fields of 2+4+2+2+2 = 12 bytes. That is why
			/// cbSize below is 12 and the whole struct is 30 bytes with Pack = 1.
			/// </summary>
			public ushort wFormatTag;
			public ushort nChannels;
			public uint nSamplesPerSec;
			public uint nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;
			public ushort cbSize;
			public ushort wID;
			public uint fdwFlags;
			public ushort nBlockSize;
			public ushort nFramesPerBlock;
			public ushort nCodecDelay;

			public MPEGLayer3WaveFormat(int SamplingRate, int Kbps, int Channels)
			{
				wFormatTag = 0x55; // WAVE_FORMAT_MPEGLAYER3
				nChannels = (ushort)Channels;
				nSamplesPerSec = (uint)SamplingRate;
				// At 128 kbps this is 128*1000/8 = 16000 bytes per second.
				nAvgBytesPerSec = (uint)(Kbps * 1000 / 8);
				nBlockAlign = 1;
				wBitsPerSample = 0;
				cbSize = 12; // MPEGLAYER3_WFX_EXTRA_BYTES
				wID = 1; // MPEGLAYER3_ID_MPEG
				fdwFlags = 2; // MPEGLAYER3_FLAG_PADDING_OFF
				// Bytes per MPEG-1 Layer III frame: 144 times the bitrate over the sample rate,
				// with integer division. For 128 kbps at 44100 Hz this gives 18432000/44100 = 417.
				nBlockSize = (ushort)(144 * Kbps * 1000 / SamplingRate);
				nFramesPerBlock = 1;
				nCodecDelay = 1393;
			}
		}

		/// <summary>
		/// ACMSTREAMHEADER（最後の4バイトは呼び出し側で cbStruct に足す）
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct AcmStreamHeader
		{
			public uint cbStruct;
			public uint fdwStatus;
			public IntPtr dwUser;
			public IntPtr pbSrc;
			public uint cbSrcLength;
			public uint cbSrcLengthUsed;
			public IntPtr dwSrcUser;
			public IntPtr pbDst;
			public uint cbDstLength;
			public uint cbDstLengthUsed;
			public IntPtr dwDstUser;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
			public uint[] dwReservedDriver;
		}

		/// <summary>
		/// Computed once at type initialization from the marshalled layouts, so they follow the
		/// process bitness; they are passed as the cb arguments of the header calls.
		/// </summary>
		public static readonly int SizeOfMIDIHDR = Marshal.SizeOf(typeof(MidiHeader));
		public static readonly int SizeOfWAVEHDR = Marshal.SizeOf(typeof(WaveHeader));
		public static readonly int SizeOfACMSTREAMHEADER = Marshal.SizeOf(typeof(AcmStreamHeader));

		// MIDI In
		[DllImport("winmm.dll")]
		public static extern uint midiInGetNumDevs();
		[DllImport("winmm.dll", CharSet = CharSet.Ansi)]
		public static extern int midiInGetDevCaps(uint uDeviceID, out MidiInCaps caps, int cbMidiInCaps);
		/// <summary>
		/// With CALLBACK_FUNCTION the driver reports input through the MidiInProc passed here.
		/// Long-message buffers go through prepare and add before start, and reset hands pending
		/// buffers back before close.
		/// </summary>
		[DllImport("winmm.dll")]
		public static extern int midiInOpen(out IntPtr lphMidiIn, uint uDeviceID, MidiInProc dwCallback, IntPtr dwInstance, uint dwFlags);
		[DllImport("winmm.dll")]
		public static extern int midiInPrepareHeader(IntPtr hMidiIn, IntPtr lpMidiInHdr, int cbMidiInHdr);
		[DllImport("winmm.dll")]
		public static extern int midiInAddBuffer(IntPtr hMidiIn, IntPtr lpMidiInHdr, int cbMidiInHdr);
		[DllImport("winmm.dll")]
		public static extern int midiInStart(IntPtr hMidiIn);
		[DllImport("winmm.dll")]
		public static extern int midiInReset(IntPtr hMidiIn);
		[DllImport("winmm.dll")]
		public static extern int midiInClose(IntPtr hMidiIn);

		// MIDI Out
		[DllImport("winmm.dll")]
		public static extern uint midiOutGetNumDevs();
		[DllImport("winmm.dll", CharSet = CharSet.Ansi)]
		public static extern int midiOutGetDevCaps(uint uDeviceID, out MidiOutCaps caps, int cbMidiOutCaps);
		/// <summary>
		/// The callback is a raw IntPtr here because MidiOut opens with CALLBACK_NULL and passes
		/// IntPtr.Zero.
		/// </summary>
		[DllImport("winmm.dll")]
		public static extern int midiOutOpen(out IntPtr lphMidiOut, uint uDeviceID, IntPtr dwCallback, IntPtr dwInstance, uint dwFlags);
		[DllImport("winmm.dll")]
		public static extern int midiOutShortMsg(IntPtr hMidiOut, uint dwMsg);
		[DllImport("winmm.dll")]
		public static extern int midiOutPrepareHeader(IntPtr hMidiOut, IntPtr lpMidiOutHdr, int cbMidiOutHdr);
		[DllImport("winmm.dll")]
		public static extern int midiOutLongMsg(IntPtr hMidiOut, IntPtr lpMidiOutHdr, int cbMidiOutHdr);
		[DllImport("winmm.dll")]
		public static extern int midiOutUnprepareHeader(IntPtr hMidiOut, IntPtr lpMidiOutHdr, int cbMidiOutHdr);
		[DllImport("winmm.dll")]
		public static extern int midiOutClose(IntPtr hMidiOut);

		// Wave In
		[DllImport("winmm.dll")]
		public static extern uint waveInGetNumDevs();
		[DllImport("winmm.dll", CharSet = CharSet.Ansi)]
		public static extern int waveInGetDevCaps(uint uDeviceID, out WaveInCaps caps, int cbWaveInCaps);
		/// <summary>
		/// The format is passed by ref so the native side reads the WaveFormatEx in place. Input
		/// buffers are prepared and added before start.
		/// </summary>
		[DllImport("winmm.dll")]
		public static extern int waveInOpen(out IntPtr phwi, uint uDeviceID, ref WaveFormatEx pwfx, WaveInProc dwCallback, IntPtr dwInstance, uint fdwOpen);
		[DllImport("winmm.dll")]
		public static extern int waveInPrepareHeader(IntPtr hwi, IntPtr pwh, int cbwh);
		[DllImport("winmm.dll")]
		public static extern int waveInAddBuffer(IntPtr hwi, IntPtr pwh, int cbwh);
		[DllImport("winmm.dll")]
		public static extern int waveInStart(IntPtr hwi);
		[DllImport("winmm.dll")]
		public static extern int waveInReset(IntPtr hwi);
		[DllImport("winmm.dll")]
		public static extern int waveInClose(IntPtr hwi);

		// Wave Out
		[DllImport("winmm.dll")]
		public static extern uint waveOutGetNumDevs();
		[DllImport("winmm.dll", CharSet = CharSet.Ansi)]
		public static extern int waveOutGetDevCaps(uint uDeviceID, out WaveOutCaps caps, int cbWaveOutCaps);
		[DllImport("winmm.dll")]
		public static extern int waveOutOpen(out IntPtr phwo, uint uDeviceID, ref WaveFormatEx pwfx, WaveOutProc dwCallback, IntPtr dwInstance, uint fdwOpen);
		[DllImport("winmm.dll")]
		public static extern int waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, int cbwh);
		/// <summary>
		/// Output buffers are prepared, written, and unprepared once the driver reports them done.
		/// </summary>
		[DllImport("winmm.dll")]
		public static extern int waveOutWrite(IntPtr hwo, IntPtr pwh, int cbwh);
		[DllImport("winmm.dll")]
		public static extern int waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, int cbwh);
		[DllImport("winmm.dll")]
		public static extern int waveOutReset(IntPtr hwo);
		[DllImport("winmm.dll")]
		public static extern int waveOutClose(IntPtr hwo);

		// ACM
		[DllImport("msacm32.dll")]
		public static extern int acmFormatSuggest(IntPtr had, ref MPEGLayer3WaveFormat pwfxSrc, ref WaveFormatEx pwfxDst, uint cbwfxDst, uint fdwSuggest);
		/// <summary>
		/// The source is an MP3 format and the destination is PCM, so these declarations convert
		/// MP3 to PCM. acmStreamSize gives the output bytes needed for a given input size, and
		/// stream headers go through prepare, convert and unprepare before close.
		/// </summary>
		[DllImport("msacm32.dll")]
		public static extern int acmStreamOpen(out IntPtr phas, IntPtr had, ref MPEGLayer3WaveFormat pwfxSrc, ref WaveFormatEx pwfxDst, IntPtr pwfltr, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
		[DllImport("msacm32.dll")]
		public static extern int acmStreamSize(IntPtr has, uint cbInput, out uint pdwOutputBytes, uint fdwSize);
		[DllImport("msacm32.dll")]
		public static extern int acmStreamPrepareHeader(IntPtr has, IntPtr pash, uint fdwPrepare);
		[DllImport("msacm32.dll")]
		public static extern int acmStreamConvert(IntPtr has, IntPtr pash, uint fdwConvert);
		[DllImport("msacm32.dll")]
		public static extern int acmStreamUnprepareHeader(IntPtr has, IntPtr pash, uint fdwUnprepare);
		[DllImport("msacm32.dll")]
		public static extern int acmStreamClose(IntPtr has);
	}
}
