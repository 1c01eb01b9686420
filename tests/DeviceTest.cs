using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace midonet.Tests
{
	/// <summary>
	/// Runs each test in a temporary working directory of its own, where the stand-in devices of
	/// stubs/ keep their files.
	/// </summary>
	public abstract class DeviceTest : IDisposable
	{
		readonly string previous = Environment.CurrentDirectory;

		protected DeviceTest()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			Environment.CurrentDirectory = dir;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = previous;
		}

		/// <summary>
		/// Plays a message into stand-in MIDI In device.
		/// </summary>
		protected static void PlayMidiIn(int device, string line)
		{
			File.AppendAllText("midi-in-" + device + ".txt", line + "\n");
		}

		/// <summary>
		/// The messages that stand-in MIDI Out device has sent so far.
		/// </summary>
		protected static string[] MidiOutLines(int device)
		{
			string name = "midi-out-" + device + ".txt";
			return File.Exists(name) ? File.ReadAllLines(name) : new string[0];
		}

		protected static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Both ends of a loopback connection: the accepted one first.
		/// </summary>
		protected static TcpClient[] Connect()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpClient client = new TcpClient();
			client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
			TcpClient accepted = listener.AcceptTcpClient();
			listener.Stop();
			return new[] { accepted, client };
		}

		/// <summary>
		/// A frame as TCPMessageHelper puts it on the wire.
		/// </summary>
		protected static byte[] Frame(ushort message, uint timestamp, params byte[] data)
		{
			MemoryStream frame = new MemoryStream();
			frame.Write(BitConverter.GetBytes((ushort)data.Length), 0, 2);
			frame.Write(BitConverter.GetBytes(message), 0, 2);
			frame.Write(BitConverter.GetBytes(timestamp), 0, 4);
			frame.Write(data, 0, data.Length);
			return frame.ToArray();
		}

		protected static byte[] Read(NetworkStream stream, int length)
		{
			byte[] data = new byte[length];
			stream.ReadTimeout = 10000;
			for (int i = 0; i < length; )
				i += stream.Read(data, i, length - i);
			return data;
		}
	}
}
