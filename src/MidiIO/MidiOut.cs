/*
 * Opens one MIDI output device by ID and sends packed short messages or SysEx buffers to it.
 * DeviceHandle is the shared state: it is nonzero only between a successful constructor and Close,
 * and every send checks it first.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using WinMMNaitive;

namespace MidiIO
{
	/// <summary>
	/// MidiOutのラッパーです
	/// </summary>
	public class MidiOut : IDisposable
	{
		/// <summary>
		/// デバイス名を取得します
		/// </summary>
		/// <returns>デバイス名</returns>
		public static string[] GetDeviceNames()
		{
			uint DevNum = WinMM.midiOutGetNumDevs();
			string[] res = new string[DevNum];

			for (uint i = 0; i < DevNum; i++)
			{
				WinMM.MidiOutCaps Cap = new WinMM.MidiOutCaps();
				WinMM.midiOutGetDevCaps(i, out Cap, Marshal.SizeOf(typeof(WinMM.MidiOutCaps)));
				// The array index equals the device ID the constructor accepts.
				res[i] = Cap.szPname;
			}

			return res;
		}

		IntPtr DeviceHandle = IntPtr.Zero;

		/// <summary>
		/// 出力先のデバイスを開きます
		/// </summary>
		/// <param name="DeviceId">デバイスID</param>
		public MidiOut(uint DeviceId)
		{
			// CALLBACK_NULL asks for no completion notification, so Write has to poll for the end
			// of a long message.
			int Result = WinMM.midiOutOpen(out DeviceHandle, DeviceId, IntPtr.Zero, IntPtr.Zero, WinMM.CALLBACK_NULL);
			if (Result != WinMM.MMSYSERR_NOERROR)
			{
				throw new Exception("デバイスが開けませんでした。(" + Result + ")");
			}
		}

		/// <summary>
		/// 短いメッセージを送ります
		/// </summary>
		/// <param name="data">メッセージ（下位バイトから順に）</param>
		public void ShortMessage(uint data)
		{
			if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");

			// Bytes are packed low byte first, so note-on 90 3C 64 is passed as 0x00643C90.
			WinMM.midiOutShortMsg(DeviceHandle, data);
		}

		/// <summary>
		/// 長いメッセージ（SysEX）を送ります。送り終わるまで戻りません
		/// </summary>
		/// <param name="data">メッセージ</param>
		public void Write(byte[] data)
		{
			if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");

			// The using block disposes the buffer only after the polling loop sees the device
			// finish. The pinned data is therefore never freed while it is still being sent.
			using (MidiBuffer Buffer = new MidiBuffer((uint)data.Length))
			{
				Array.Copy(data, Buffer.Data, data.Length);
				WinMM.midiOutPrepareHeader(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR);
				WinMM.midiOutLongMsg(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR);
				// デバイスがバッファを使い終わるまで待つ
				while (WinMM.midiOutUnprepareHeader(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR) == WinMM.MIDIERR_STILLPLAYING)
					Thread.Sleep(1);
			}
		}

		/// <summary>
		/// デバイスを閉じます
		/// </summary>
		public void Close()
		{
			if (DeviceHandle == IntPtr.Zero) return;

			WinMM.midiOutClose(DeviceHandle);
			// Zeroing the handle makes later sends throw, and makes a repeated Close or Dispose do
			// nothing.
			DeviceHandle = IntPtr.Zero;
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			Close();
		}

		#endregion
	}
}
