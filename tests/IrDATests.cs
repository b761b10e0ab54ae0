/*
 * Tests the IrDA layer against station memory files. Stations.Use points IRDA_STATIONS at one .bin
 * path per name in a new temp folder. Wait polls with message pumping until a condition holds or a
 * timeout expires. The tests cover GACProcessor searches with new and lost counts, an unopenable
 * path raising error code 2, and a GACSocket command sequence whose results arrive through events
 * and stay in the station file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using IrDANet;
using Xunit;

namespace Tests
{
	/// <summary>Station files for the IrDA stand-in, in a folder of the test's own.</summary>
	public static class Stations
	{
		public static string[] Use(params string[] names)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			var files = new List<string>();
			foreach (string n in names)
				files.Add(Path.Combine(dir, n + ".bin"));
			// Paths are joined with Path.PathSeparator, and the files themselves are not created
			// here. With no names the variable becomes empty.
			Environment.SetEnvironmentVariable("IRDA_STATIONS", string.Join(Path.PathSeparator.ToString(), files));
			return files.ToArray();
		}

		/// <summary>
		/// Polls every 5 ms and pumps Windows messages between polls. Assert fails with "timed out"
		/// once ms has passed, 10 s by default.
		/// </summary>
		public static void Wait(Func<bool> done, int ms = 10000)
		{
			var end = DateTime.Now.AddMilliseconds(ms);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(5);
			}
		}
	}

	public class IrDATests
	{
		[Fact]
		public void SearchReportsNewAndLostStations()
		{
			string[] files = Stations.Use("first", "second");
			var gac = new GACProcessor();
			var found = new List<GACDevice>();
			var lost = new List<GACDevice>();
			int[] counts = null;
			gac.NewGACDevice += (s, d) => found.Add(d);
			gac.LoosedGACDevice += (s, d) => lost.Add(d);
			gac.SearchCompleted += (s, n, nw, old) => counts = new[] { n, nw, old };

			// Search returns 0 at once and reports through SearchCompleted, so counts is awaited.
			Assert.Equal(0, gac.Search());
			Stations.Wait(() => counts != null);
			// Both stations are new and none is lost. Serials follow file order, so "second" gets
			// 1001.
			Assert.Equal(new[] { 2, 2, 0 }, counts);
			Assert.Equal(2, found.Count);
			Assert.Equal("RP#02", found[0].PName);
			Assert.Equal("second", found[1].Name);
			Assert.Equal(1001, found[1].Serial);
			// A fresh station's range matches the first list, so TestDiap accepts 145000000 with
			// it and refuses it with the other.
			Assert.True(found[0].TestDiap(145000000, new[] { 145, 149, 165, 174, 174, 174, 174, 174 }));
			Assert.False(found[0].TestDiap(145000000, new[] { 145, 150, 166, 175, 175, 175, 175, 175 }));

			// Narrowing the list to the first file leaves one station in total, with none new and
			// "second" lost.
			Environment.SetEnvironmentVariable("IRDA_STATIONS", files[0]);
			counts = null;
			gac.Search();
			Stations.Wait(() => counts != null);
			Assert.Equal(new[] { 1, 0, 1 }, counts);
			Assert.Single(lost);
			Assert.Equal("second", lost[0].Name);
		}

		[Fact]
		public void StationFileThatCannotBeOpenedRaisesError()
		{
			// The folder in the path does not exist, so opening the station file fails with error
			// code 2.
			Environment.SetEnvironmentVariable("IRDA_STATIONS", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "none", "st.bin"));
			var gac = new GACProcessor();
			int code = 0;
			gac.Error += (s, c, m) => code = c;
			gac.Search();
			Stations.Wait(() => code != 0);
			Assert.Equal(2, code);
		}

		[Fact]
		public void SocketCommandsAnswerFromStationMemory()
		{
			string[] files = Stations.Use("station");
			IrDASocket.DeviceList list = IrDASocket.GetDeviceList(out int error);
			var sock = new GACSocket();
			var events = new List<string>();
			GACDevice info = null;
			byte[] segment = null, hk = null;
			int word = -2;
			// Events are locked because handlers may run off the test thread while seen reads the
			// list.
			Action<string> add = e => { lock (events) events.Add(e); };
			sock.ConnectCompleted += (s, r) => add("connect " + r);
			sock.Closed += (s, r) => add("closed " + r);
			sock.OnError += (s, c, m) => add("error " + c);
			sock.OnGetInfo += (s, d) => { info = d; add("info"); };
			sock.OnGetSegment += (s, n, d) => { segment = d; add("get " + n); };
			sock.OnSetSegment += (s, n) => add("set " + n);
			sock.OnEraseSegment += (s, n) => add("erase " + n);
			sock.OnReload += (s, r) => add("reload " + r);
			sock.OnGetWord += (s, a, w) => { word = w; add("word " + a); };
			sock.OnSetHKData += (s, n) => add("sethk " + n);
			sock.OnGetHKData += (s, d) => { hk = d; add("hk"); };
			sock.OnSetChannel += (s, r) => add("channel " + r);
			Func<string, bool> seen = e => { lock (events) return events.Contains(e); };
			// Each command waits for the socket to be free and clears old events. It must return
			// 0, and the named event must then arrive.
			Action<Func<int>, string> run = (command, e) =>
			{
				Stations.Wait(() => !sock.IsBusy);
				lock (events) events.Clear();
				Assert.Equal(0, command());
				Stations.Wait(() => seen(e));
			};

			run(() => sock.Connect(list.Device[0].irdaDeviceID), "connect True");
			run(sock.GetInfo, "info");
			Assert.Equal(1000, info.Serial);
			// Bit 0x100 of Params is clear at first. It is set after the header is written to
			// segment 256 and the station is reloaded.
			Assert.Equal(0, info.Params & 0x100);

			run(() => sock.GetSegment(1), "get 1");
			Assert.Equal(512, segment.Length);
			Assert.Equal(9, segment[0xF8]);

			// A 128-byte header, all 0xFF except 3 and 2 in its first two bytes, must read back
			// unchanged from segment 256.
			byte[] header = new byte[128];
			for (int i = 0; i < 128; i++) header[i] = 0xFF;
			header[0] = 3; header[1] = 2;
			run(() => sock.SetSegment(256, header), "set 256");
			run(() => sock.GetSegment(256), "get 256");
			Assert.Equal(header, segment);
			run(() => sock.EraseSegment(512), "erase 512");
			run(sock.Reload, "reload True");
			run(sock.GetInfo, "info");
			Assert.Equal(0x100, info.Params & 0x100);

			byte[] words = new byte[128];
			// Low byte first: bytes 10 and 11 hold 0x34 and 0x12, so word 5 reads as 0x1234.
			// SetHKData reports 128 bytes, and the data also comes back through OnGetHKData.
			words[10] = 0x34; words[11] = 0x12;
			run(() => sock.SetHKData(words), "sethk 128");
			Stations.Wait(() => seen("hk"));
			Assert.Equal(words, hk);
			run(() => sock.GetWord(5), "word 5");
			Assert.Equal(0x1234, word);

			run(() => sock.SetChannel(new byte[16]), "channel True");
			// Segment 300 is refused with error 4. segment ends null, so the failed read also
			// raised OnGetSegment, with no data.
			run(() => sock.GetSegment(300), "error 4");
			Assert.Null(segment);

			// data longer than the segment is refused, and the socket stays free
			Assert.Equal(-3, sock.SetSegment(256, new byte[129]));
			Assert.False(sock.IsBusy);

			// a station that does not answer in time: its answer is held back
			sock.TimeOut = 50;
			object link = typeof(GACSocket).GetField("sock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sock);
			// Holding the lock on the link's private packets object keeps the answer unhandled
			// past the 50 ms TimeOut. OnGetWord then arrives with address -1.
			lock (typeof(IrDASocket).GetField("packets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(link))
				run(() => sock.GetWord(6), "word -1");
			run(sock.Close, "closed True");

			// the memory stays in the station file
			byte[] mem = File.ReadAllBytes(files[0]);
			// The file keeps 5012 bytes of memory. The header's first byte 3 is at offset 4628,
			// and the high byte 0x12 of word 5 is at 4884 + 11, the spot AdminTests reads for grid
			// row 5.
			Assert.Equal(5012, mem.Length);
			Assert.Equal(3, mem[4628]);
			Assert.Equal(0x12, mem[4884 + 11]);
		}
	}
}
