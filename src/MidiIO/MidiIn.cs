/*
 * Wraps a WinMM MIDI input device so that short messages and SysEx data reach managed handlers.
 * The constructor opens the device with a callback and starts a worker thread. Start then prepares
 * buffers, hands them to the driver and begins input. The callback copies each filled buffer's
 * bytes to OnLongMsg, then queues the buffer and signals an event so the worker re-adds it to the
 * driver. Close stops the worker through a shared flag and the event, then closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WinMMNaitive;
using System.Threading;

namespace MidiIO
{
	/// <summary>
	/// MidiInのラッパーです
	/// </summary>
	public class MidiIn : IDisposable
	{
		/// <summary>
		/// 長いメッセージ（SysEX）を受け取った時に呼び出されます
		/// </summary>
		/// <param name="data">メッセージ</param>
		/// <param name="dwTimeStamp">タイムスタンプ</param>
		public delegate void MidiInLongMessageHandler(byte[] data, uint dwTimeStamp);
		/// <summary>
		/// 短いメッセージを受け取った時に呼び出されます
		/// </summary>
		/// <param name="data">メッセージ</param>
		/// <param name="dwTimeStamp">タイムスタンプ</param>
		public delegate void MidiInShortMessageHandler(uint data, uint dwTimeStamp);

		/// <summary>
		/// デバイス名を取得します
		/// </summary>
		/// <returns>デバイス名</returns>
		public static string[] GetDeviceNames()
		{
			uint DevNum = WinMM.midiInGetNumDevs();
			// The array has one slot per device, and slot i holds the name of the device queried
			// with index i.
			string[] res = new string[DevNum];

			for (uint i = 0; i < DevNum; i++)
			{
				WinMM.MidiInCaps Cap = new WinMM.MidiInCaps();
				WinMM.midiInGetDevCaps(i, out Cap, Marshal.SizeOf(typeof(WinMM.MidiInCaps)));
				res[i] = Cap.szPname;
			}

			return res;
		}
		/// <summary>
		/// 長いメッセージ（SysEX）を受け取った時に呼び出されます
		/// </summary>
		public MidiInLongMessageHandler OnLongMsg;
		/// <summary>
		/// 短いメッセージを受け取った時に呼び出されます
		/// </summary>
		public MidiInShortMessageHandler OnShortMsg;

		bool Closing;
		Queue<MidiBuffer> WaitingForCloseBuffers = new Queue<MidiBuffer>();
		Thread MidiInProcThread;
		AutoResetEvent BufferCloseEvent = new AutoResetEvent(true);

		IntPtr DeviceHandle = IntPtr.Zero;

		/// <summary>
		/// Holding the delegate in a field keeps it referenced while the driver calls through its
		/// function pointer.
		/// </summary>
		WinMM.MidiInProc Proc;
		private void MidiInProc(IntPtr hMidiIn, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2)
		{
			if (wMsg == WinMM.MIM_LONGDATA)
			{
				WinMM.MidiHeader Header = (WinMM.MidiHeader)Marshal.PtrToStructure(param1, typeof(WinMM.MidiHeader));
				// The header's user field holds a GCHandle that leads back to the MidiBuffer
				// owning this header.
				MidiBuffer Buffer = (MidiBuffer)GCHandle.FromIntPtr(Header.dwUser).Target;

				// Only dwBytesRecorded bytes are valid, and the copy lets the handler keep the
				// data after the buffer is reused.
				byte[] data = new byte[Header.dwBytesRecorded];
				Array.Copy(Buffer.Data, data, Header.dwBytesRecorded);

				if (OnLongMsg != null) OnLongMsg(data, (uint)param2);

				// The buffer is not re-added here; the worker thread does that after the event
				// wakes it.
				lock (WaitingForCloseBuffers)
					WaitingForCloseBuffers.Enqueue(Buffer);
				BufferCloseEvent.Set();
			}
			if (wMsg == WinMM.MIM_DATA)
			{
				// For short messages, param1 carries the packed message bytes and param2 the
				// timestamp.
				if (OnShortMsg != null) OnShortMsg((uint)param1, (uint)param2);
			}
		}
		private void MidiInProcThreadStart()
		{
			while (!Closing)
			{
				BufferCloseEvent.WaitOne();

				// One wake-up drains the whole queue, so several Set calls made before the wait
				// returns are all served.
				while (WaitingForCloseBuffers.Count > 0)
				{
					MidiBuffer Buffer;
					lock (WaitingForCloseBuffers)
						Buffer = WaitingForCloseBuffers.Dequeue();

					// Once Closing is set, dequeued buffers are dropped instead of going back to
					// the driver.
					if (!Closing)
						WinMM.midiInAddBuffer(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR);
				}
			}
		}

		/// <summary>
		/// 入力元のデバイスを開きます
		/// </summary>
		/// <param name="DeviceId">デバイスID</param>
		public MidiIn(uint DeviceId)
		{
			Close();

			Closing = false;
			Proc = new WinMM.MidiInProc(MidiInProc);
			int Result = WinMM.midiInOpen(out DeviceHandle, DeviceId, Proc, IntPtr.Zero, WinMM.CALLBACK_FUNCTION);
			if (Result != WinMM.MMSYSERR_NOERROR)
			{
				throw new Exception("デバイスが開けませんでした。(" + Result + ")");
			}

			MidiInProcThread = new Thread(MidiInProcThreadStart);
			MidiInProcThread.Start();
		}

		/// <summary>
		/// デバイスを閉じます
		/// </summary>
		public void Close()
		{
			if (DeviceHandle == IntPtr.Zero) return;

			OnLongMsg = null;
			OnShortMsg = null;
			// Closing is set before the reset, so the worker drops the buffers that the driver
			// hands back instead of adding them again.
			Closing = true;
			WinMM.midiInReset(DeviceHandle);

			BufferCloseEvent.Set();
			// Join returns after the worker sees Closing and leaves its loop.
			MidiInProcThread.Join();

			WinMM.midiInClose(DeviceHandle);
			DeviceHandle = IntPtr.Zero;
		}

		/// <summary>
		/// この関数を呼び出すまでコールバック関数は呼び出されません
		/// </summary>
		/// <param name="Buffers">バッファー数</param>
		/// <param name="BufferSize">バッファーサイズ</param>
		public void Start(int Buffers, int BufferSize)
		{
			if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");
			BufferCloseEvent.Reset();

			for (int i = 0; i < Buffers; i++)
			{
				// For example, Start(4, 1024) gives the driver four buffers of 1024 bytes each.
				MidiBuffer Buffer = new MidiBuffer((uint)BufferSize);
				WinMM.midiInPrepareHeader(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR);
				WinMM.midiInAddBuffer(DeviceHandle, Buffer.pHeader, WinMM.SizeOfMIDIHDR);
			}

			WinMM.midiInStart(DeviceHandle);
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			Close();
		}

		#endregion
	}
}
