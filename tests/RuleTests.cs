/*
 * Checks the TCP framing and a few edge rules. TCPMessageHelper writes and reassembles frames and
 * reports a closed peer as message -1. NetMIDI drops a short-message payload under four bytes.
 * GetIDFromString falls back to its default, and the MP3 decoder refuses to decode before Open.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using MidiIO;
using Xunit;

namespace midonet.Tests
{
	public class RuleTests : DeviceTest
	{
		[Fact]
		public void FramesCarryLengthTypeAndTimestampAndArriveWhole()
		{
			var tcp = Connect();
			var received = new BlockingCollection<Tuple<int, uint, byte[]>>();
			Func<Tuple<int, uint, byte[]>> next = () =>
			{
				Tuple<int, uint, byte[]> message;
				Assert.True(received.TryTake(out message, 10000), "timed out");
				return message;
			};
			using (TCPMessageHelper helper = new TCPMessageHelper(tcp[0], (m, t, d) => received.Add(Tuple.Create(m, t, d))))
			{
				var peer = tcp[1].GetStream();
				helper.Write(6, 0x01020304, new byte[] { 1, 2, 3, 4, 5 });
				byte[] frame = Read(peer, 13);
				// The frame is the two-byte length 5, the type 6 and the timestamp 0x01020304, all
				// little-endian, followed by the five payload bytes.
				Assert.Equal(new byte[] { 5, 0, 6, 0, 4, 3, 2, 1, 1, 2, 3, 4, 5 }, frame);

				// The payload comes in two writes, then a frame with none.
				peer.Write(frame, 0, 10);
				// The first write is ten bytes: the 8-byte header plus two payload bytes. The
				// pause makes the reader see a partial payload before the last three bytes arrive.
				Thread.Sleep(100);
				peer.Write(frame, 10, 3);
				// A frame of length 0 must still be delivered, with an empty array.
				byte[] empty = Frame(3, 9);
				peer.Write(empty, 0, empty.Length);

				var whole = next();
				Assert.Equal(6, whole.Item1);
				Assert.Equal(0x01020304u, whole.Item2);
				Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, whole.Item3);
				var none = next();
				Assert.Equal(3, none.Item1);
				Assert.Equal(9u, none.Item2);
				Assert.Empty(none.Item3);

				tcp[1].Close();
				// Closing the peer is reported through the same callback as message -1.
				Assert.Equal(-1, next().Item1);
			}

			// A peer that closes in the middle of a frame ends the reader too.
			tcp = Connect();
			using (new TCPMessageHelper(tcp[0], (m, t, d) => received.Add(Tuple.Create(m, t, d))))
			{
				// The header promises 5 payload bytes, but only 2 are sent before the close.
				tcp[1].GetStream().Write(Frame(6, 0, 1, 2, 3, 4, 5), 0, 10);
				tcp[1].Close();
				Assert.Equal(-1, next().Item1);
			}
		}

		[Fact]
		public void ShortMessageOfFewerThanFourBytesIsDropped()
		{
			var tcp = Connect();
			using (MidiOut midiOut = new MidiOut(0))
			using (new NetMIDI(tcp[0], null, null, null, new[] { midiOut }))
			{
				var peer = tcp[1].GetStream();
				byte[] cut = Frame(6, 0, 0x90, 0x3C);
				byte[] whole = Frame(6, 0, 0x90, 0x3C, 0x7F, 0x00);
				peer.Write(cut, 0, cut.Length);
				peer.Write(whole, 0, whole.Length);

				// Only the four-byte frame produces output, and the device line holds its first
				// three bytes.
				WaitFor(() => MidiOutLines(0).Length == 1);
				// The pause gives a wrongly delivered frame time to show up as a second line.
				Thread.Sleep(100);
				Assert.Equal(new[] { "90 3C 7F" }, MidiOutLines(0));
			}
		}

		[Fact]
		public void GetIDFromStringFallsBackToTheDefault()
		{
			using (Form1 form = new Form1())
			{
				string[] names = { "Stand-in MIDI In 0", "Stand-in MIDI In 1" };
				Assert.Equal(1, form.GetIDFromString(names, "Stand-in MIDI In 1", 7));
				// A null or unknown name returns the default 7, while a listed name returns its
				// index.
				Assert.Equal(7, form.GetIDFromString(names, null, 7));
				Assert.Equal(7, form.GetIDFromString(names, "Stand-in MIDI In 2", 7));
			}
		}

		[Fact]
		public void DecodeBeforeOpenIsRefused()
		{
			Assert.Throws<InvalidOperationException>(() => new AcmMP3Decoder.AcmMp3Decoder().Decode(new byte[] { 0xFF, 0xFB }));
		}
	}
}
