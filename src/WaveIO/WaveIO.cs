/*
 * Wraps the winmm waveform API for playback and recording, with WaveBuffer tying a managed byte
 * array to an unmanaged WAVEHDR. Each side opens a device with a callback that runs on the
 * driver's thread. The callback recovers the owning WaveBuffer through the GCHandle stored in
 * dwUser, queues it and signals an AutoResetEvent. A worker thread started in the constructor
 * drains that queue: WaveOut unprepares and disposes played buffers, while WaveIn hands recorded
 * buffers back to the device for reuse. Close resets the device, sets the stop flag, wakes the
 * worker, joins it, and only then closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using WinMMNaitive;

namespace WaveIO
{
    //WaveInProcを充実させるためのライブラリ
    //HDR専用クラス。出力と入力
    public class WaveBuffer : IDisposable
    {
        /// <summary>
        /// Points to an unmanaged WAVEHDR owned by this buffer; this pointer, not a managed struct,
        /// is what every device call receives.
        /// </summary>
        public IntPtr pHeader;
        /// <summary>
        /// Pinned so the address in lpData stays valid while the driver reads or fills Data; if
        /// Data could move, the driver would touch stale memory.
        /// </summary>
        public GCHandle DataBufferHandle;
        public byte[] Data;

        private bool Disposed = false;

        //data = バッファの大きさを指定
        public WaveBuffer(uint dwSize)
        {
            Data = new byte[dwSize];
            pHeader = Marshal.AllocHGlobal(WinMM.SizeOfWAVEHDR);//バッファヘッダのマーシャラーによる自動生成
            DataBufferHandle = GCHandle.Alloc(Data, GCHandleType.Pinned);

            // dwUser carries a normal GCHandle to this instance, which is how a callback turns a
            // bare header pointer back into its WaveBuffer; that handle also keeps the object
            // alive until Dispose frees it.
            WinMM.WaveHeader Header = new WinMM.WaveHeader()//HDRのインスタンスを作る
            {
                dwUser = (IntPtr)GCHandle.Alloc(this),//ヘッダからインスタンスを取得できるように仕込みを加える
                lpData = DataBufferHandle.AddrOfPinnedObject(),//固定されたデータバッファを格納する
                dwBufferLength = dwSize//データバッファの長さが必要（なんで？）
            };
            Marshal.StructureToPtr(Header, pHeader, true);//マーシャラを使ってstructure化
        }

        //バッファを使用しない場合に解放する
        public void Dispose()
        {
            // The flag makes a second Dispose a no-op, so the handles are never freed twice.
            if (Disposed) return;

            //ここでバッファを解放する。
            DataBufferHandle.Free();
            // The GCHandle in dwUser is freed too, or it would keep this object alive forever.
            ((GCHandle)((WinMM.WaveHeader)Marshal.PtrToStructure(pHeader, typeof(WinMM.WaveHeader))).dwUser).Free();
            Data = null;
            // The header memory is released only after the dwUser handle has been read out of it
            // above.
            Marshal.FreeHGlobal(pHeader);
            pHeader = IntPtr.Zero;
            GC.SuppressFinalize(this);

            Disposed = true;
        }
    }

    //出力専用クラス。WaveOutProcをいじる。
    public class WaveOut : IDisposable
    {
        /// <summary>
        /// Filled on the callback thread and emptied on the worker thread; Enqueue and Dequeue both
        /// lock the queue itself.
        /// </summary>
        private Queue<WaveBuffer> WaitingForCloseBuffers = new Queue<WaveBuffer>();

        /// <summary>
        /// Starting signalled lets the worker's first WaitOne return at once, find the queue empty
        /// and wait again.
        /// </summary>
        private AutoResetEvent BufferCloseEvent = new AutoResetEvent(true);

        /// <summary>
        /// Stop flag for the worker loop; false only while the device is open.
        /// </summary>
        public bool Closed = true;

        private IntPtr DeviceHandle = IntPtr.Zero;
        private Thread WaveOutProcThread;
        /// <summary>
        /// Held in a field so the delegate passed to waveOutOpen is not collected while the driver
        /// can still call it.
        /// </summary>
        private WinMM.WaveOutProc Proc;

        public static string[] GetDeviceNames()
        {
            // The index of each name in the returned array is the device id the constructor
            // expects.
            uint DeviceNum = WinMM.waveOutGetNumDevs();
            string[] DeviceNames = new string[DeviceNum];

            for (uint i = 0; i < DeviceNum; ++i)
            {
                WinMM.WaveOutCaps Caps = new WinMM.WaveOutCaps();

                WinMM.waveOutGetDevCaps(i, out Caps, Marshal.SizeOf(typeof(WinMM.WaveOutCaps)));

                DeviceNames[i] = Caps.szPname;
            }

            return DeviceNames;
        }

        public WaveOut(uint DeviceId, int SamplesPerSec, int BitsPerSample, int Channels)
        {
            // On a new instance DeviceHandle is still zero, so this returns immediately.
            Close();

            Closed = false;

            WinMM.WaveFormatEx Format = new WinMM.WaveFormatEx(SamplesPerSec, BitsPerSample, Channels);//フォーマットを構造体化

            Proc = new WinMM.WaveOutProc(WaveOutProc);
            int Result = WinMM.waveOutOpen(out DeviceHandle, DeviceId, ref Format, Proc, IntPtr.Zero, WinMM.CALLBACK_FUNCTION);//デバイスを開く

            // On failure the worker thread is never started.
            if (Result != WinMM.MMSYSERR_NOERROR) throw new Exception("デバイスが開けませんでした。(" + Result + ")");

            WaveOutProcThread = new Thread(WaveOutProcThreadStart);
            WaveOutProcThread.Start();


        }

        public void Close()
        {
            if (DeviceHandle == IntPtr.Zero) return;

            // Reset comes first so pending buffers come back through WOM_DONE; Closed and Set then
            // let the worker leave its loop before Join.
            WinMM.waveOutReset(DeviceHandle);
            Closed = true;
            BufferCloseEvent.Set();
            WaveOutProcThread.Join();
            // The handle is closed only after Join, because the worker still passes DeviceHandle
            // to waveOutUnprepareHeader.
            WinMM.waveOutClose(DeviceHandle);
            DeviceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Each call copies data into its own WaveBuffer, so the caller may reuse its array at
        /// once; four calls of 1764 bytes queue four headers played in that order, each freed by
        /// the worker after its WOM_DONE.
        /// </summary>
        public void Write(byte[] data)
        {
            if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");


            BufferCloseEvent.Reset();

            WaveBuffer Buffer = new WaveBuffer((uint)data.Length);

            Array.Copy(data, Buffer.Data, data.Length);//データをバッファにコピーする

            WinMM.waveOutPrepareHeader(DeviceHandle, Buffer.pHeader, WinMM.SizeOfWAVEHDR);
            WinMM.waveOutWrite(DeviceHandle, Buffer.pHeader, WinMM.SizeOfWAVEHDR);
        }

        public void Reset()
        {
            if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");

            // Stops playback and marks queued buffers done, so they still reach the worker for
            // release.
            WinMM.waveOutReset(DeviceHandle);
        }

        private void WaveOutProc(IntPtr hWaveOut, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2)
        {
            // Other messages, such as open and close notices, are ignored.
            if (wMsg == WinMM.WOM_DONE)//バッファ解放フラグを探す
            {
                WinMM.WaveHeader Header = (WinMM.WaveHeader)Marshal.PtrToStructure(param1, typeof(WinMM.WaveHeader));//param1 = メモリ領域番地　typeof(型指定)　→　だから中身は分かんない

                lock (WaitingForCloseBuffers)
                    WaitingForCloseBuffers.Enqueue((WaveBuffer)((GCHandle)Header.dwUser).Target);

                BufferCloseEvent.Set();//バッファがNONEになったことを表示す
            }
        }

        private void WaveOutProcThreadStart()
        {
            while (!Closed)
            {
                // Several Set calls before one wake collapse into a single signal, so the inner
                // loop drains everything queued rather than one buffer per wake.
                BufferCloseEvent.WaitOne();

                while (WaitingForCloseBuffers.Count > 0)//存在している間実行される
                {
                    WaveBuffer wr;
                    lock (WaitingForCloseBuffers)
                        wr = WaitingForCloseBuffers.Dequeue();//バッファを一時的に削除する

                    // Unpreparing must precede Dispose, which frees the header memory the device
                    // still refers to.
                    WinMM.waveOutUnprepareHeader(DeviceHandle, wr.pHeader, WinMM.SizeOfWAVEHDR);//前処理を解除する
                    wr.Dispose();//削除できたバッファを開放してやる
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    //入力専用クラス
    public class WaveIn : IDisposable
    {
        /// <summary>
        /// Invoked on the driver's callback thread with a fresh copy of the recorded bytes, so a
        /// handler may keep the array.
        /// </summary>
        public WaveInDataHandler OnData;

        private Queue<WaveBuffer> WaitingForCloseBuffers = new Queue<WaveBuffer>();

        private AutoResetEvent BufferCloseEvent = new AutoResetEvent(true);

        public delegate void WaveInDataHandler(byte[] data, uint dwTimeStamp);

        private IntPtr DeviceHandle = IntPtr.Zero;
        private bool Closing = false;

        private Thread WaveInProcThread;
        /// <summary>
        /// Kept in a field for the same reason as in WaveOut: the driver holds only an unmanaged
        /// pointer to this delegate.
        /// </summary>
        private WinMM.WaveInProc Proc;

        public static string[] GetDeviceNames()
        {
            uint DeviceNum = WinMM.waveInGetNumDevs();
            string[] DeviceNames = new string[DeviceNum];

            for (uint i = 0; i < DeviceNum; ++i)
            {
                WinMM.WaveInCaps Caps = new WinMM.WaveInCaps();

                WinMM.waveInGetDevCaps(i, out Caps, Marshal.SizeOf(typeof(WinMM.WaveInCaps)));

                DeviceNames[i] = Caps.szPname;
            }

            return DeviceNames;
        }

        public WaveIn(uint DeviceId, int SamplesPerSec, int BitsPerSample, int Channels)
        {
            Close();

            Closing = false;

            WinMM.WaveFormatEx Format = new WinMM.WaveFormatEx(SamplesPerSec, BitsPerSample, Channels);//フォーマット設定

            Proc = new WinMM.WaveInProc(WaveInProc);
            int Result = WinMM.waveInOpen(out DeviceHandle, DeviceId, ref Format, Proc, IntPtr.Zero, WinMM.CALLBACK_FUNCTION);

            if (Result != WinMM.MMSYSERR_NOERROR) throw new Exception("デバイスが開けませんでした。(" + Result + ")");

            WaveInProcThread = new Thread(WaveInProcThreadStart);
            WaveInProcThread.Start();
        }

        public void Close()
        {
            if (DeviceHandle == IntPtr.Zero) return;

            OnData = null;//イベントハンドラがある場合消去する
            // Closing is set before the reset, which returns pending buffers through WIM_DATA, so
            // the worker does not add them again; OnData is already null, so the caller does not
            // see them.
            Closing = true;
            WinMM.waveInReset(DeviceHandle);//バッファからデータを削除
            BufferCloseEvent.Set();//開放の指示を出す
            WaveInProcThread.Join();//スレッドが動いている場合戻るまで待つ
            WinMM.waveInClose(DeviceHandle);//メモリからデータを放流（多人数で共有する際に困るから）
            DeviceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Buffers and BufferSize set a fixed pool: Buffers 4 and BufferSize 4410 queue four
        /// 4410-byte buffers before waveInStart, and the device fills them in order.
        /// </summary>
        public void Start(int Buffers, int BufferSize)
        {

            if (DeviceHandle == IntPtr.Zero) throw new InvalidOperationException("開いてないんだけど！");

            BufferCloseEvent.Reset();

            for (int i = 0; i < Buffers; ++i)//いくつデータがあるか、バッファーサイズが何バイトか指定すれば提供する
            {
                WaveBuffer wr = new WaveBuffer((uint)BufferSize);
                WinMM.waveInPrepareHeader(DeviceHandle, wr.pHeader, WinMM.SizeOfWAVEHDR);//前処理をしながら提供する
                WinMM.waveInAddBuffer(DeviceHandle, wr.pHeader, WinMM.SizeOfWAVEHDR);//バッファをデバイスに渡す
            }

            WinMM.waveInStart(DeviceHandle);
        }

        private void WaveInProc(IntPtr hWaveIn, uint wMsg, uint dwInstance, IntPtr param1, IntPtr param2)
        {
            if (wMsg == WinMM.WIM_DATA)//バッファが満ちてるかを調べる
            {
                WinMM.WaveHeader Header = (WinMM.WaveHeader)Marshal.PtrToStructure(param1, typeof(WinMM.WaveHeader));//param1 = メモリ領域番地　typeof(型指定)　→　だから中身は分かんない

                WaveBuffer Buffer = (WaveBuffer)((GCHandle)Header.dwUser).Target;//該当するバッファに参照をつなぐ

                // Only dwBytesRecorded bytes are valid, which after a reset can be fewer than the
                // buffer length.
                byte[] Data = new byte[Header.dwBytesRecorded];
                Array.Copy(Buffer.Data, Data, Header.dwBytesRecorded);//提供されたバッファのデータを新しい配列にコピーする

                if (OnData != null) OnData(Data, (uint)param2);//データの取得イベント ( byte[]型の情報, uint型の時間情報 ) を外部提供

                // Queued after OnData returns, so the buffer is not handed back to the device
                // while its data is still being copied.
                lock (WaitingForCloseBuffers)
                    WaitingForCloseBuffers.Enqueue(Buffer);//キューにバッファーを放り込む

                BufferCloseEvent.Set();//バッファ解放の指示を出す
            }
        }

        private void WaveInProcThreadStart()
        {
            while (!Closing)
            {
                BufferCloseEvent.WaitOne();

                while (WaitingForCloseBuffers.Count > 0)
                {
                    WaveBuffer wr;
                    lock (WaitingForCloseBuffers)
                        wr = WaitingForCloseBuffers.Dequeue();

                    // The header is still prepared, so it is re-added as is and the same pool
                    // keeps cycling while recording.
                    if (!Closing) WinMM.waveInAddBuffer(DeviceHandle, wr.pHeader, WinMM.SizeOfWAVEHDR);//バッファを再提供する
                }
            }
        }

        /// <summary>
        /// Disposing only closes the device; a closed instance stays closed.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
