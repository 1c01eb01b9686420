/*
 * Decodes MPEG Layer 3 data to 16-bit PCM through the Windows ACM stream API. Open builds an MP3
 * source format and a PCM target with the same rate and channel count, asks ACM whether that
 * conversion is possible, and opens a stream into DeviceHandle. Each Decode call joins the input
 * left over from the previous call to the new bytes, converts them in one pass, and keeps whatever
 * ACM did not consume in buffer for next time. Close decodes that leftover with empty input and
 * then closes the stream; Open and Dispose both go through Close.
 */
using System;
using System.Runtime.InteropServices;

namespace AcmMP3Decoder
{
	class AcmMp3Decoder : IDisposable
	{
		/// <summary>
		/// Input bytes the last conversion left unconsumed; starts empty and is placed before the
		/// next Decode input.
		/// </summary>
		byte[] buffer = new byte[0];

		/// <summary>
		/// Open ACM stream handle; IntPtr.Zero means closed, which Decode rejects and Close treats
		/// as nothing to do.
		/// </summary>
		IntPtr DeviceHandle = IntPtr.Zero;

		public void Open(int SamplingRate, int Channels, int Kbps)
		{
			// Closing first lets Open be called again on an open decoder; the old stream's final
			// decoded output is discarded here.
			Close();

            WinMMNaitive.WinMM.MPEGLayer3WaveFormat mf =
                new WinMMNaitive.WinMM.MPEGLayer3WaveFormat(SamplingRate, Kbps, Channels);
            WinMMNaitive.WinMM.WaveFormatEx pcm = new WinMMNaitive.WinMM.WaveFormatEx(SamplingRate, 16, Channels);
			// A nonzero result means no driver offered a PCM target for this MP3 format; the code
			// is put into the exception message.
			int ret = WinMMNaitive.WinMM.acmFormatSuggest(IntPtr.Zero, ref mf, ref pcm, (uint)
				Marshal.SizeOf(typeof(WinMMNaitive.WinMM.WaveFormatEx)), 0x10000u);
			if (ret != WinMMNaitive.WinMM.MMSYSERR_NOERROR)
				throw new Exception("このマシン、MP3デコードできないって言ってるんですけど^^;; (" + ret + ")");

			ret = WinMMNaitive.WinMM.acmStreamOpen(out DeviceHandle, IntPtr.Zero, ref mf, ref pcm, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0u);
			if (ret != WinMMNaitive.WinMM.MMSYSERR_NOERROR)
				throw new Exception("なんか知らんが、ACM開けないってさ (" + ret + ")");
		}

		public byte[] Decode(byte[] Data)
		{
			if (DeviceHandle == IntPtr.Zero)
				throw new InvalidOperationException("まだ開いてないんですけど。");

			// Example: 100 leftover bytes plus a 1000-byte chunk give a 1100-byte source, leftover
			// first so the stream stays in order.
			byte[] fullData = new byte[buffer.Length + Data.Length];
			Array.Copy(buffer, fullData, buffer.Length);
			Array.Copy(Data, 0, fullData, buffer.Length, Data.Length);

			// Output per call is capped at 44100 bytes; cbDstLengthUsed reports how much of it was
			// filled.
			byte[] OutputBuffer = new byte[44100];

			uint pOut;
			WinMMNaitive.WinMM.acmStreamSize(DeviceHandle, (uint)fullData.Length, out pOut, 1u);

			// Both arrays are pinned so the garbage collector cannot move them while ACM holds
			// their addresses in the header.
			GCHandle handle = GCHandle.Alloc(fullData, GCHandleType.Pinned);
			GCHandle handle2 = GCHandle.Alloc(OutputBuffer, GCHandleType.Pinned);

			IntPtr ptrStreamHeader = Marshal.AllocHGlobal(WinMMNaitive.WinMM.SizeOfACMSTREAMHEADER);

			Marshal.StructureToPtr(new WinMMNaitive.WinMM.AcmStreamHeader()
			{
                cbStruct = (uint)(WinMMNaitive.WinMM.SizeOfACMSTREAMHEADER + 4), // アライメント調整
                pbSrc = handle.AddrOfPinnedObject(),
				cbSrcLength = (uint)fullData.Length,
				cbSrcLengthUsed = 0,
				pbDst = handle2.AddrOfPinnedObject(),
				cbDstLength = (uint)OutputBuffer.Length,
				cbDstLengthUsed = 0,
            }, ptrStreamHeader, true);

			// The header is prepared before conversion and unprepared before it is read back and
			// freed.
			WinMMNaitive.WinMM.acmStreamPrepareHeader(DeviceHandle, ptrStreamHeader, 0);
			WinMMNaitive.WinMM.acmStreamConvert(DeviceHandle, ptrStreamHeader, 0);
			WinMMNaitive.WinMM.acmStreamUnprepareHeader(DeviceHandle, ptrStreamHeader, 0);

			// Reading the header back picks up the byte counts ACM wrote during conversion.
			WinMMNaitive.WinMM.AcmStreamHeader streamHeader
                = (WinMMNaitive.WinMM.AcmStreamHeader)Marshal.PtrToStructure(ptrStreamHeader, typeof(WinMMNaitive.WinMM.AcmStreamHeader));

			Marshal.FreeHGlobal(ptrStreamHeader);

			handle.Free();
			handle2.Free();

			byte[] data = new byte[(int)streamHeader.cbDstLengthUsed];
			Array.Copy(OutputBuffer, data, data.Length);

			// Source bytes ACM did not use; with 1100 given and 1000 used, 100 bytes carry over to
			// the next call.
			byte[] rest = new byte[streamHeader.cbSrcLength - streamHeader.cbSrcLengthUsed];
			Array.Copy(fullData, (int)streamHeader.cbSrcLengthUsed, rest, 0, rest.Length);

			buffer = rest;

			return data;
		}

		public byte[] Close()
		{
			if (DeviceHandle == IntPtr.Zero)
				return new byte[] { };

			// Empty input pushes the held leftover through one last conversion, and its output
			// goes to the caller.
			byte[] left = Decode(new byte[] { });
			WinMMNaitive.WinMM.acmStreamClose(DeviceHandle);
			DeviceHandle = IntPtr.Zero;
			return left;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
