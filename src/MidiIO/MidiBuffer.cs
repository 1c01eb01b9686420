/*
 * Owns one unmanaged MIDIHDR and a pinned managed byte array that it points at, so the MIDI driver
 * can read the data at a fixed address. Dispose releases the header, the pin and the handle to
 * this object.
 */
using System;
using System.Runtime.InteropServices;
using WinMMNaitive;

namespace MidiIO
{
	/// <summary>
	/// MIDIHDR とそのデータバッファです（WaveIO.WaveBuffer のMIDI版）
	/// </summary>
	public class MidiBuffer : IDisposable
	{
		public IntPtr pHeader;
		public GCHandle DataBufferHandle;
		public byte[] Data;

		/// <summary>
		/// バッファを確保します
		/// </summary>
		/// <param name="dwSize">バッファサイズ</param>
		public MidiBuffer(uint dwSize)
		{
			Data = new byte[dwSize];
			pHeader = Marshal.AllocHGlobal(WinMM.SizeOfMIDIHDR);
			DataBufferHandle = GCHandle.Alloc(Data, GCHandleType.Pinned);

			// dwUser holds a GCHandle to this object, which Dispose reads back from the header to
			// free.
			WinMM.MidiHeader Header = new WinMM.MidiHeader()
			{
				dwUser = (IntPtr)GCHandle.Alloc(this),
				lpData = DataBufferHandle.AddrOfPinnedObject(),
				dwBufferLength = dwSize,
				dwReserved = new IntPtr[8]
			};
			Marshal.StructureToPtr(Header, pHeader, false);
		}

		public void Dispose()
		{
			// A second Dispose returns here because pHeader was zeroed.
			if (pHeader == IntPtr.Zero) return;

			WinMM.MidiHeader Header = (WinMM.MidiHeader)Marshal.PtrToStructure(pHeader, typeof(WinMM.MidiHeader));
			GCHandle.FromIntPtr(Header.dwUser).Free();
			DataBufferHandle.Free();
			Data = null;
			Marshal.FreeHGlobal(pHeader);
			pHeader = IntPtr.Zero;
		}
	}
}
