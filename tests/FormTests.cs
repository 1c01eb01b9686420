/*
 * Drives Form1 through its named controls. One test saves settings from a loaded form and checks
 * that a second loaded form restores them. The other starts listening on a free port and checks
 * that a connecting client first receives a frame of type 3.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace midonet.Tests
{
	public class FormTests : DeviceTest
	{
		/// <summary>
		/// A Form1 after its Load event, as the program shows it.
		/// </summary>
		static Form1 Loaded()
		{
			Form1 form = new Form1();
			// OnLoad is protected, so reflection invokes it to raise Load without showing the
			// window.
			typeof(Form).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
			return form;
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// Find also searches nested controls; indexing [0] throws if no control has that name.
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void SavedSettingsAreRestoredOnLoad()
		{
			using (Form1 form = Loaded())
			{
				// A newly loaded form shows 17526 on both ports before SaveSettings has run.
				Assert.Equal(17526, Find<NumericUpDown>(form, "updownPort").Value);
				Assert.Equal(17526, Find<NumericUpDown>(form, "updownPortC").Value);

				Find<ComboBox>(form, "comboMidiIn").SelectedIndex = 1;
				Find<ComboBox>(form, "comboMidiOut").SelectedIndex = 1;
				Find<TextBox>(form, "textServer").Text = "127.0.0.1";
				Find<NumericUpDown>(form, "updownPort").Value = 20000;
				Find<NumericUpDown>(form, "updownPortC").Value = 20001;
				Find<TrackBar>(form, "trackWaveOutBooster").Value = 6;
				Find<CheckedListBox>(form, "listMidiIn").SetItemChecked(1, true);
				Find<CheckedListBox>(form, "listMidiOut").SetItemChecked(0, true);
				form.SaveSettings();
			}

			using (Form1 form = Loaded())
			{
				Assert.Equal(1, Find<ComboBox>(form, "comboMidiIn").SelectedIndex);
				Assert.Equal(1, Find<ComboBox>(form, "comboMidiOut").SelectedIndex);
				// The wave device combos were never changed, so they must come back at index 0.
				Assert.Equal(0, Find<ComboBox>(form, "comboWaveIn").SelectedIndex);
				Assert.Equal(0, Find<ComboBox>(form, "comboWaveOut").SelectedIndex);
				Assert.Equal("127.0.0.1", Find<TextBox>(form, "textServer").Text);
				Assert.Equal(20000, Find<NumericUpDown>(form, "updownPort").Value);
				Assert.Equal(20001, Find<NumericUpDown>(form, "updownPortC").Value);
				Assert.Equal(6, Find<TrackBar>(form, "trackWaveOutBooster").Value);
				Assert.Equal(new[] { 1 }, Find<CheckedListBox>(form, "listMidiIn").CheckedIndices.Cast<int>());
				Assert.Equal(new[] { 0 }, Find<CheckedListBox>(form, "listMidiOut").CheckedIndices.Cast<int>());
			}
		}

		[Fact]
		public void ListenServesAClient()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			// The probe only finds an unused port, and it stops so the form can bind that port.
			probe.Stop();

			Form1 form = new Form1();
			// Show raises Load, unlike the bare constructor.
			form.Show();
			try
			{
				Find<NumericUpDown>(form, "updownPort").Value = port;
				Find<Button>(form, "btnListen").PerformClick();

				using (TcpClient client = new TcpClient("127.0.0.1", port))
				{
					byte[] header = Read(client.GetStream(), 8);
					// Bytes 2 and 3 of the 8-byte header hold the message type, after the two-byte
					// payload length.
					Assert.Equal(3, BitConverter.ToUInt16(header, 2)); // GAPRESET
				}
			}
			finally
			{
				form.Close();
			}
		}
	}
}
