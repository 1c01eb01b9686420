using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LameMP3Encoder;
using MidiIO;
using WaveIO;
using Xunit;

namespace midonet.Tests
{
	/// <summary>
	/// A server-side and a client-side NetMIDI over loopback, on the stand-in devices, joined as
	/// Form1 joins them.
	/// </summary>
	public class RelayTests : DeviceTest
	{
		[Fact]
		public void MidiGoesBothWays()
		{
			var tcp = Connect();
			using (MidiIn serverIn = new MidiIn(0), clientIn = new MidiIn(1))
			using (MidiOut serverOut = new MidiOut(0), clientOut0 = new MidiOut(0), clientOut1 = new MidiOut(1))
			{
				serverIn.Start(256, 256);
				clientIn.Start(256, 256);
				using (new NetMIDI(tcp[0], null, null, new[] { serverIn }, new[] { serverOut }))
				using (new NetMIDI(tcp[1], null, null, new[] { clientIn }, new[] { clientOut0, clientOut1 }))
				{
					PlayMidiIn(1, "90 3C 64");
					PlayMidiIn(1, "F0 7E 7F 09 01 F7");
					PlayMidiIn(0, "B0 07 64");

					// Out 0 is written by the server's device and the client's first one alike.
					WaitFor(() => MidiOutLines(0).Length == 3 && MidiOutLines(1).Length == 1);
					Assert.Equal(new[] { "90 3C 64", "B0 07 64", "F0 7E 7F 09 01 F7" }, MidiOutLines(0).OrderBy(l => l));
					Assert.Equal(new[] { "B0 07 64" }, MidiOutLines(1));
				}
			}
		}

		[Fact]
		public void ToneArrivesAsTheSameToneAndBoostRaisesIt()
		{
			// 4 s of 440 Hz at a tenth of full scale, 16-bit stereo at 44100 Hz.
			byte[] tone = new byte[44100 * 4 * 4];
			for (int i = 0; i < tone.Length / 4; i++)
			{
				byte[] sample = BitConverter.GetBytes((short)(3277 * Math.Sin(2 * Math.PI * 440 * i / 44100)));
				sample.CopyTo(tone, i * 4);
				sample.CopyTo(tone, i * 4 + 2);
			}
			File.WriteAllBytes("wave-in-0.raw", tone);

			var tcp = Connect();
			using (WaveIn waveIn = new WaveIn(0, 44100, 16, 2))
			using (WaveOut waveOut = new WaveOut(0, 44100, 16, 2))
			{
				waveIn.Start(32, (int)LameEncoder.GetSamplesPerChunk(44100, 2, 160) * 2);
				using (new NetMIDI(tcp[0], waveIn, null, null, null))
				using (NetMIDI client = new NetMIDI(tcp[1], null, waveOut, null, null))
				{
					const int second = 44100 * 4;
					WaitFor(() => Length() > second);
					short[] plain = Left(second / 4, second / 2);
					// A 440 Hz tone crosses zero 880 times a second.
					int crossings = Enumerable.Range(1, plain.Length - 1).Count(i => (plain[i - 1] < 0) != (plain[i] < 0));
					Assert.InRange(crossings * 44100.0 / plain.Length / 2, 430, 450);

					client.WaveOutBooster = 12;
					long mark = Length();
					WaitFor(() => Length() > mark + second);
					Assert.True(Rms(Left(mark + second / 2, second / 2)) > 3 * Rms(plain));
				}
			}
		}

		static long Length()
		{
			return File.Exists("wave-out-0.raw") ? new FileInfo("wave-out-0.raw").Length : 0;
		}

		/// <summary>
		/// The left channel of wave-out-0.raw from byte offset on.
		/// </summary>
		static short[] Left(long offset, int bytes)
		{
			byte[] data = File.ReadAllBytes("wave-out-0.raw");
			return Enumerable.Range(0, bytes / 4).Select(i => BitConverter.ToInt16(data, (int)offset + i * 4)).ToArray();
		}

		static double Rms(short[] samples)
		{
			return Math.Sqrt(samples.Average(s => (double)s * s));
		}

		[Fact]
		public void AfterResetTimingThePeerStillReplaysAtOnce()
		{
			var tcp = Connect();
			using (MidiIn serverIn = new MidiIn(0))
			using (MidiOut clientOut = new MidiOut(0))
			{
				serverIn.Start(256, 256);
				using (new NetMIDI(tcp[0], null, null, new[] { serverIn }, null))
				using (NetMIDI client = new NetMIDI(tcp[1], null, null, null, new[] { clientOut }))
				{
					// Both clocks run for a while; the reset zeroes the client's, and GAPRESET the
					// server's, or the server's timestamps would lie 2 s in the client's future.
					Thread.Sleep(2000);
					client.ResetTiming();
					Thread.Sleep(200);

					Stopwatch watch = Stopwatch.StartNew();
					PlayMidiIn(0, "90 40 7F");
					WaitFor(() => MidiOutLines(0).Length == 1);
					Assert.InRange(watch.ElapsedMilliseconds, 0, 1000);
				}
			}
		}
	}
}
