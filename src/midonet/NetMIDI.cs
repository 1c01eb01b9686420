/*
 * NetMIDI links local MIDI and audio devices to a peer over TCP. Local MIDI input and MP3-encoded
 * wave input are sent as framed messages stamped with a local performance-counter time. Incoming
 * messages arrive on the TCPMessageHelper reader thread through TcpMessage. Received MIDI is
 * queued with a shifted timestamp, and a separate writer thread plays it to every MIDI output once
 * the local timer reaches that time. Received MP3 is decoded, gain-adjusted and written to wave
 * output. Dispose waits for the writer thread to stop before detaching handlers and closing the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using LameMP3Encoder;
using AcmMP3Decoder;
using MidiIO;
using WaveIO;
using Timer;

namespace midonet
{
    class NetMIDI : IDisposable
    {
        /// <summary>
        /// The numeric value of each member is its code on the wire. TcpMessage ignores INFO, PING,
        /// PONG and GAPRESETOK.
        /// </summary>
        enum Message : ushort { INFO, PING, PONG, GAPRESET, GAPRESETOK, MIDILONG, MIDISHORT, MP3 };
        /// <summary>
        /// A received MIDI message, paired with the local timer value at which the writer thread
        /// should play it.
        /// </summary>
        class Packet
        {
            public Packet(int timestamp, Message msg, byte[] data) { this.timestamp = timestamp; this.msg = msg; this.data = data; }
            public int timestamp;
            public Message msg;
            public byte[] data;
        }

        private TCPMessageHelper tcpClient;
        private LameMP3Encoder.LameEncoder lameEnc;
        private AcmMP3Decoder.AcmMp3Decoder acmDec;
        private MidiIO.MidiOut[] midiOut;
        private MidiIO.MidiIn[] midiIn;
        private WaveIO.WaveIn waveIn;
        private WaveIO.WaveOut waveOut;
        private Timer.PerformanceCounter timer;
        
        /// <summary>
        /// Gain in dB applied to decoded incoming audio. 0 gives a multiplier of 1, so samples stay
        /// unchanged.
        /// </summary>
        public int WaveOutBooster = 0;

        private MidiIO.MidiIn.MidiInLongMessageHandler milonghandler;
        private MidiIO.MidiIn.MidiInShortMessageHandler mishorthandler;
        private WaveIO.WaveIn.WaveInDataHandler widatahandler;

        /// <summary>
        /// The TCP reader thread enqueues and the writer thread dequeues, so both sides lock the
        /// queue.
        /// </summary>
        private Queue<Packet> midiQueue = new Queue<Packet>();
        /// <summary>
        /// The largest observed lag between the local timer and peer timestamps. It is added to
        /// every queued timestamp so messages keep their original spacing.
        /// </summary>
        private int gap = 0;
        private bool disposed = false;

        /// <summary>
        /// While true, the writer thread plays queued messages at once instead of waiting. It is
        /// cleared only after the queue drains.
        /// </summary>
        private bool ResettingGap = false;
        private Thread midiWriterThread = null;

        public NetMIDI(TcpClient tcp, WaveIO.WaveIn wi, WaveIO.WaveOut wo, MidiIO.MidiIn[] mi, MidiIO.MidiOut[] mo)
        {
            // Store the In/Out streams for later disposal
            this.waveIn = wi;
            this.waveOut = wo;
            // Null arrays become empty so the writer thread and Dispose can loop over them without
            // null checks.
            this.midiIn = mi ?? new MidiIn[0];
            this.midiOut = mo ?? new MidiOut[0];

            // Timer (~200ns resolution) for syncronising with peer
            this.timer = new Timer.PerformanceCounter();

            // Event handlers for Midi/Wave In
            this.milonghandler  = new MidiIn.MidiInLongMessageHandler(MidiInLong);
            this.mishorthandler = new MidiIn.MidiInShortMessageHandler(MidiInShort);
            this.widatahandler  = new WaveIn.WaveInDataHandler(WaveInData);

            // Init Codecs
            if (wi != null)
            {
                lameEnc = new LameEncoder();
                lameEnc.Open(44100, 2, 160);
            }

            if (wo != null)
            {
                acmDec = new AcmMp3Decoder();
                acmDec.Open(44100, 2, 160);
            }

            // Start TCP/IP message decoder (handles bi-directional midi sending/recieving)
            this.tcpClient = new TCPMessageHelper(tcp, new TCPMessageHelper.TCPMessageHandler(TcpMessage));

            // The timer is reset and GAPRESET sent before inputs are hooked up. The peer resets
            // its timer on receipt, so both clocks start from roughly the same moment.
            this.timer.Reset();
            this.tcpClient.Write((ushort)Message.GAPRESET, 0, null);

            // Start recording
            if (wi != null)
            {
                wi.OnData += widatahandler;
            }

            // Start Handling MidiIn
            if (mi != null)
            {
                foreach (MidiIn M in mi)
                {
                    M.OnLongMsg += milonghandler;
                    M.OnShortMsg += mishorthandler;
                }
            }

            // The writer thread starts last, after the codecs and handlers it relies on exist.
            this.midiWriterThread = new Thread(new ThreadStart(this.midiWriterProc));
            this.midiWriterThread.Start();
        }

        // Modifies 16-bit data stream by gain (in dB) amount
        // Added because VoIP generally goes too quiet for my need
        private byte[] WaveGain(byte[] input, double dB)
        {
            // The buffer is read as 16-bit samples and changed in place; an odd trailing byte is
            // left alone. Example: dB = 6 gives a multiplier of about 1.995, so 20000 becomes
            // 39905 and is clamped to 32767.
            int sampleCount = input.Length / 2;
            double multiplier = Math.Pow(10, dB / 20.0);

            for (int i = 0; i < sampleCount; i++)
            {
                int sample = BitConverter.ToInt16(input, i * 2);
                sample = (int)Math.Max(short.MinValue, Math.Min(sample * multiplier, short.MaxValue));
                byte[] b = BitConverter.GetBytes((short)sample);
                Array.Copy(b, 0, input, i * 2, b.Length);
            }

            return input;
        }

        /// <summary>
        /// The device timestamp is ignored; the shared performance-counter time is sent so the peer
        /// can align playback.
        /// </summary>
        private void MidiInLong(byte[] data, uint timestamp)
        {
            // Pass direct to socket
            this.tcpClient.Write((ushort)Message.MIDILONG, this.timer.GetTime(), data);
        }

        private void MidiInShort(uint data, uint timestamp)
        {
            // Pass direct to socket
            this.tcpClient.Write((ushort)Message.MIDISHORT, this.timer.GetTime(), BitConverter.GetBytes(data));
        }

        private void WaveInData(byte[] data, uint timestamp)
        {
            byte[] encoded = this.lameEnc.Encode(data);
            // The encoder can return nothing until it has buffered enough input, and then no
            // packet is sent.
            if (encoded.Length == 0)
                return; // Encoder not flushed yet

            this.tcpClient.Write((ushort)Message.MP3, this.timer.GetTime(), encoded);
        }

        public void ResetTiming()
        {
            if (disposed)
                return;

            // Setting this makes the writer flush pending MIDI immediately. Resetting waveOut
            // drops audio queued under the old timing.
            this.ResettingGap = true;
            this.gap = 0;
            this.timer.Reset();
            this.tcpClient.Write((ushort)Message.GAPRESET, 0, null);
            if (this.waveOut != null && !this.waveOut.Closed)
            {
                this.waveOut.Reset();
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            // Just make sure the midi write queue has flushed
            this.ResettingGap = true;
            while (this.midiWriterThread != null && this.midiWriterThread.IsAlive)
                Thread.Sleep(1);

            if (this.waveIn != null)
            {
                this.waveIn.OnData -= this.widatahandler;
            }

            // Remove MIDI In Handlers
            if (this.midiIn != null)
            {
                foreach (MidiIn M in midiIn)
                {
                    M.OnLongMsg -= this.milonghandler;
                    M.OnShortMsg -= this.mishorthandler;
                }
            }

            this.tcpClient.Dispose();
        }

        // This handles all comms from the socket
        private void TcpMessage(int msg, uint timestamp, byte[] data)
        {
            // Socket closed
            if (msg == -1)
            {
                // The helper reports -1 when its reader thread stops.
                this.Dispose();
                return;
            }

            switch ((Message)msg)
            {
                default:
                    break;
                case Message.GAPRESET:
                    // +/- 30 to try and make sure no notes are skipped
                    this.ResettingGap = true;
                    this.timer.Reset();
                    // Starting at -30 plays early messages 30 timer units ahead of their stamp,
                    // until a measured lag raises the value.
                    this.gap = -30;
                    break;
                case Message.MIDILONG:
                case Message.MIDISHORT:
                    // A short message carries exactly one 32-bit value
                    if ((Message)msg == Message.MIDISHORT && (data == null || data.Length < 4))
                        break;

                    // Work out if we need to adjust the timing value to get packets played in sync
                    this.gap = Math.Max((int)(this.timer.GetTime() - timestamp), this.gap);
                    lock (midiQueue)
                    {
                        // Example: local time 1000 and stamp 980 give a lag of 20. With gap at
                        // -30, gap becomes 20 and the message is queued for local time 1000.
                        this.midiQueue.Enqueue(new Packet((int)timestamp + this.gap, (Message)msg, data));
                    }
                    break;
                case Message.MP3:
                    if (this.waveOut != null && !this.waveOut.Closed)
                    {
                        // The decoder output is boosted by WaveOutBooster before being queued on
                        // the device.
                        this.waveOut.Write(WaveGain(this.acmDec.Decode(data), WaveOutBooster));
                    }
                    break;
            }
        }

        // Checks the queue every 1ms
        private void midiWriterProc()
        {
            while (!this.disposed)
            {
                // Count is read without the lock. Only this thread dequeues, so a nonzero count
                // still leaves an item to take.
                while (this.midiQueue.Count > 0)
                {
                    Packet msg;
                    lock(midiQueue)
                    {
                        msg = this.midiQueue.Dequeue();
                    }
                    
                    // Wait until synchro time to fire the message
                    while (!this.ResettingGap && (int)this.timer.GetTime() < msg.timestamp)
                        Thread.Sleep(1);

                    if (msg.msg == Message.MIDISHORT)
                    {
                        foreach (MidiOut M in this.midiOut)
                        {
                            // The 32-bit value is rebuilt from the first four bytes. TcpMessage
                            // dropped any shorter payloads.
                            M.ShortMessage(BitConverter.ToUInt32(msg.data, 0));
                        }
                    }
                    else
                    {
                        foreach (MidiOut M in this.midiOut)
                        {
                            M.Write(msg.data);
                        }
                    }
                }

                // This is reached only after the queue has emptied, so a reset flushes everything
                // queued before it.
                this.ResettingGap = false;
                Thread.Sleep(1);
            }
        }
    }
}
