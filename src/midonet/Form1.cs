/*
 * Main window of a tool that links MIDI and audio devices over TCP in server or client mode. In
 * server mode btnListen_Click opens the chosen wave-in and MIDI devices, starts a TcpListener, and
 * runs a background thread that wraps each accepted connection in a NetMIDI sharing those devices.
 * In client mode btnCoonect_Click connects to a server, opens the checked MIDI devices and a
 * wave-out device, and wraps that one connection in a NetMIDI. Device choices, ports and the boost
 * level are saved to Setting.dat as XML after a successful start and restored on load, matched by
 * device name. Finalizer releases clients, devices and the listener, then exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using WaveIO;
using Net = System.Net;
using System.Xml.Serialization;
using LameMP3Encoder;

namespace midonet
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fields written to Setting.dat; devices are stored by name, not index, so LoadSettings
        /// can still find them if device order changes.
        /// </summary>
        [Serializable()]
        public class Settings
        {
            public string mi;
            public string mo;
            public string wi;
            public string wo;
            public string server;
            public int port;
            public int portC;
            public int woboost;

            /// <summary>
            /// Empty arrays let LoadSettings search these when no file was read.
            /// </summary>
            public string[] mis = new string[] { };
            public string[] mos = new string[] { };
        }

        /// <summary>
        /// Empty arrays rather than null let Finalizer loop over them before any mode has started.
        /// </summary>
        MidiIO.MidiIn[] mi = new MidiIO.MidiIn[0];
        MidiIO.MidiOut[] mo = new MidiIO.MidiOut[0];
        /// <summary>
        /// The accept thread adds to this under lock, and the UI handlers lock it before iterating.
        /// </summary>
        List<NetMIDI> Clients = new List<NetMIDI>();

        WaveIn wi;
        WaveOut wo;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
		{
			// 入力デバイス情報を取得して設定
			comboMidiIn.Items.AddRange(MidiIO.MidiIn.GetDeviceNames());
			comboMidiOut.Items.AddRange(MidiIO.MidiOut.GetDeviceNames());
			comboWaveIn.Items.AddRange(WaveIn.GetDeviceNames());
			comboWaveOut.Items.AddRange(WaveOut.GetDeviceNames());
			listMidiIn.Items.AddRange(MidiIO.MidiIn.GetDeviceNames());
			listMidiOut.Items.AddRange(MidiIO.MidiOut.GetDeviceNames());

            LoadSettings();

            // The /autorun switch starts server mode right after settings load, using the restored
            // devices and port.
            if (Environment.CommandLine.IndexOf("/autorun") != -1)
                btnListen_Click(null, null);

            // Without Lame the client tab is shown first, and tab_Selecting refuses a switch to
            // the server tab.
            if (!Lame.Available)
                tab.SelectedIndex = 1;
		}

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Finalizer();
        }

        /// <summary>
        /// Runs on form close and after any startup error; clients are disposed before the devices
        /// they were given are closed.
        /// </summary>
        private void Finalizer()
        {
            lock (Clients)
                for (int i = 0; i < Clients.Count; i++)
                    Clients[i].Dispose();

            if (mi != null)
				foreach (MidiIO.MidiIn o in mi)
					o.Close();

			if (mo != null)
				foreach (MidiIO.MidiOut o in mo)
					o.Close();

			if (wi != null)
				wi.Close();

			if (wo != null)
				wo.Close();

            // Clearing Pending ends PendingThread's loop; waiting for the thread lets it finish
            // its current pass before the listener is stopped.
            if (Pending)
            {
                Pending = false;
                while (pendingThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
                Server.Stop();
            }
             

            // Application.Exit means a failed start ends the program rather than returning to the
            // form.
            Application.Exit();
        }

        TcpListener Server;
        bool Pending = false;
        Thread pendingThread;

        /// <summary>
        /// Polls every 100 ms instead of blocking in AcceptTcpClient, so clearing Pending stops it
        /// within one interval. Every accepted client gets the same device objects.
        /// </summary>
        private void PendingThread()
        {
            while (Pending)
            {
                if (Server.Pending())
                {
                    lock (Clients)
                        Clients.Add(new NetMIDI(Server.AcceptTcpClient(), wi, wo, mi, mo));
                }

                Thread.Sleep(100);
            }
        }

        private void btnListen_Click(object sender, EventArgs e)
        {
            // Disabling the tabs keeps a second mode from being started while this one runs.
            tab.Enabled = false;
            try
            {
                Server = new TcpListener(Net.IPAddress.Any, (int)updownPort.Value);
                Server.Stop();
                Server.Start(); // WaveIn,MidiInが先だとWinSock2.0が引けないことがあった。

                // Capture is fixed at 44100 Hz, 16 bits, 2 channels.
                wi = new WaveIn((uint)comboWaveIn.SelectedIndex, 44100, 16, 2);
                mi = new MidiIO.MidiIn[1] { new MidiIO.MidiIn((uint)comboMidiIn.SelectedIndex) };
                mo = new MidiIO.MidiOut[1] { new MidiIO.MidiOut((uint)comboMidiOut.SelectedIndex) };

                mi[0].Start(256, 256);
                // The second argument is twice what the LAME encoder reports per chunk for 44100
                // Hz, 2 channels and 160.
                wi.Start(32, (int)LameEncoder.GetSamplesPerChunk(44100, 2, 160) * 2);

                pendingThread = new Thread(PendingThread);
                // Pending is set before Start so the thread's loop condition holds on its first
                // check.
                Pending = true;
                pendingThread.Start();

                // Saving only after every device opened keeps choices that failed out of
                // Setting.dat.
                SaveSettings();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "初期化エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Finalizer();
            }
        }

        private void btnCoonect_Click(object sender, EventArgs e)
        {
            tab.Enabled = false;
            try
            {
                TcpClient c = new TcpClient(textServer.Text, (int)updownPortC.Value);

                // One MidiIn per checked entry in listMidiIn, in list order; with none checked the
                // array is empty.
                mi = new MidiIO.MidiIn[listMidiIn.CheckedIndices.Count];
                for (int i = 0; i < mi.Length; i++)
                {
                    mi[i] = new MidiIO.MidiIn((uint)listMidiIn.CheckedIndices[i]);
                    mi[i].Start(256, 256);
                }

                mo = new MidiIO.MidiOut[listMidiOut.CheckedIndices.Count];
                for (int i = 0; i < mo.Length; i++)
                {
                    mo[i] = new MidiIO.MidiOut((uint)listMidiOut.CheckedIndices[i]);
                }

                wo = new WaveIO.WaveOut((uint)comboWaveOut.SelectedIndex, 44100, 16, 2);

                // Only btnListen_Click assigns wi, so in client mode it is passed as null here.
                Clients.Add(new NetMIDI(c, wi, wo, mi, mo));

                SaveSettings();
            }
            catch(Exception e2)
            {
                MessageBox.Show(e2.Message, "初期化エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Finalizer();
            }
        }

        /// <summary>
        /// Resets timing on every connected client, under the list lock.
        /// </summary>
        private void btnReflesh_Click(object sender, EventArgs e)
        {
            lock (Clients)
                foreach (NetMIDI nm in Clients)
                    nm.ResetTiming();
        }

        private void trackWaveOutBooster_Scroll(object sender, EventArgs e)
        {
            lock (Clients)
                foreach (NetMIDI nm in Clients)
                    nm.WaveOutBooster = trackWaveOutBooster.Value;
        }

        /// <summary>
        /// Maps a saved device name to its current index; a null key or a name no longer present
        /// yields defaultval, so a removed device falls back to index 0.
        /// </summary>
        public int GetIDFromString(string[] searchfor, string key, int defaultval)
        {
            if (key == null)
                return defaultval;

            int idx = Array.IndexOf<string>(searchfor, key);
            if (idx == -1)
                return defaultval;
            return idx;
        }

        private void LoadSettings()
        {
            Settings sets = new Settings();

            try
            {
                // Throwing into the empty catch leaves sets at its defaults, as an unreadable file
                // does.
                if (!File.Exists("Setting.dat"))
                    throw new Exception();

                using (var fs = File.OpenRead("Setting.dat"))
                {
                    // 逆シリアル化オブジェクトを作る
                    var xml = new XmlSerializer(typeof(Settings));
                    // ファイルから逆シリアル化
                    sets = (Settings)xml.Deserialize(System.Xml.XmlReader.Create(fs));
                }
            }
            catch { }

            try
            {
                // Any failure here, such as index 0 on an empty device list, is swallowed by the
                // catch below, leaving later controls at their designer values.
                comboMidiIn.SelectedIndex = GetIDFromString(MidiIO.MidiIn.GetDeviceNames(), sets.mi, 0);
                comboMidiOut.SelectedIndex = GetIDFromString(MidiIO.MidiOut.GetDeviceNames(), sets.mo, 0);
                comboWaveIn.SelectedIndex = GetIDFromString(WaveIO.WaveIn.GetDeviceNames(), sets.wi, 0);
                comboWaveOut.SelectedIndex = GetIDFromString(WaveIO.WaveOut.GetDeviceNames(), sets.wo, 0);

                string[] mis = MidiIO.MidiIn.GetDeviceNames();
                for (int i = 0; i < mis.Length; i++)
                    if (Array.IndexOf(sets.mis, mis[i]) != -1)
                        listMidiIn.SetItemChecked(i, true);

                string[] mos = MidiIO.MidiOut.GetDeviceNames();
                for (int i = 0; i < mos.Length; i++)
                    if (Array.IndexOf(sets.mos, mos[i]) != -1)
                        listMidiOut.SetItemChecked(i, true);

                textServer.Text = sets.server ?? "";
                // An unsaved port reads back as 0, so 17526 is used instead; the updowns' minimum
                // is 1.
                updownPort.Value = sets.port == 0 ? 17526 : sets.port;
                updownPortC.Value = sets.portC == 0 ? 17526 : sets.portC;
                // Setting Value from code does not raise Scroll, so this only positions the
                // trackbar.
                trackWaveOutBooster.Value = sets.woboost;
			}
            catch { }
        }

		public void SaveSettings()
        {
			try
			{
				Settings sets = new Settings();

				// With nothing selected, SelectedIndex is -1 and indexing throws; the catch then
				// skips saving entirely.
				sets.wi = WaveIn.GetDeviceNames()[comboWaveIn.SelectedIndex];
				sets.wo = WaveOut.GetDeviceNames()[comboWaveOut.SelectedIndex];
				sets.mi = MidiIO.MidiIn.GetDeviceNames()[comboMidiIn.SelectedIndex];
				sets.mo = MidiIO.MidiOut.GetDeviceNames()[comboMidiOut.SelectedIndex];

				sets.port = (int)updownPort.Value;
				sets.portC = (int)updownPortC.Value;
				sets.server = textServer.Text;

				sets.woboost = trackWaveOutBooster.Value;

				List<string> lst = new List<string>();
				foreach (int i in listMidiIn.CheckedIndices)
					lst.Add(MidiIO.MidiIn.GetDeviceNames()[i]);
				sets.mis = lst.ToArray();

				lst = new List<string>();
				foreach (int i in listMidiOut.CheckedIndices)
					lst.Add(MidiIO.MidiOut.GetDeviceNames()[i]);
				sets.mos = lst.ToArray();


				using (var fs = File.Create("Setting.dat"))
				{
					// XmlSerializer オブジェクトを作成する
					var xml = new XmlSerializer(typeof(Settings));

					// 設定をファイルにシリアル化して保存する
					xml.Serialize(fs, sets);
				}
			}
            catch {}
        }

        /// <summary>
        /// Cancelling the selection keeps the user off the server tab while the Lame encoder is
        /// unavailable.
        /// </summary>
        private void tab_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPageIndex == 0 && !Lame.Available)
            {
                MessageBox.Show("サーバーモードを利用するにはLame_enc.dllが必要です。", "lame_enc.dllが見つかりません。", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
            }
        }
    }
}
