/*
 * Exercises the rp02 parser and print view against station files prepared by Stations. ParserRun
 * wires the parser's events into fields and turns the asynchronous BeginLoad and BeginSave into
 * blocking calls. Most tests build an RP2 with Box, save or load it through that wrapper, then
 * check the box read back, the raw station bytes or the collected error codes. The XML, range and
 * print preview tests use parser and RView instances directly, the last by counting dark pixels on
 * the rendered preview pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using rp02;
using Xunit;

namespace Tests
{
	/// <summary>A parser with its events recorded, as Form1 subscribes them.</summary>
	public class ParserRun
	{
		public parser p = new parser();
		/// <summary>
		/// Error codes in the order they are raised; the lock guards additions made from the
		/// parser's event handler, and the tests only check membership.
		/// </summary>
		public List<int> errors = new List<int>();
		public bool? loaded, saved, infoOk;
		public string info;
		public List<int> keys = new List<int>();
		public RSACryptoServiceProvider answer;

		public ParserRun()
		{
			p.Error += (s, c, m) => { lock (errors) errors.Add(c); };
			p.OnLoad += (s, ok) => loaded = ok;
			p.OnSave += (s, ok) => saved = ok;
			p.OnGetInfo += (s, i, ok) => { info = i.ToString(); infoOk = ok; };
			// Only requests with code 2 are answered: the key number is recorded and answer is
			// handed back, and answer may be null, which SignedWriteIsCheckedOnRead relies on.
			p.OnKeyRequired += (object s, int k, DateTime d, ref RSACryptoServiceProvider r, int code) =>
			{
				if (code == 2)
				{
					keys.Add(k);
					r = answer;
				}
			};
		}

		public bool Load()
		{
			// Reset before starting so the wait sees this load's result and not an earlier one;
			// the second wait keeps the next Begin call from overlapping a parser that is still
			// busy.
			loaded = null;
			Assert.True(p.BeginLoad("") >= 0);
			Stations.Wait(() => loaded != null);
			Stations.Wait(() => !p.IsBusy);
			return loaded.Value;
		}

		public bool Save()
		{
			saved = null;
			Assert.True(p.BeginSave("") >= 0);
			Stations.Wait(() => saved != null);
			Stations.Wait(() => !p.IsBusy);
			return saved.Value;
		}
	}

	public class Rp02Tests
	{
		/// <summary>
		/// Check runs on the empty box before any channels are added; channel i receives at 145 MHz
		/// plus 12.5 kHz steps and transmits at 150 MHz plus 25 kHz steps, so for 40 channels the
		/// last is 145487500/150975000.
		/// </summary>
		static RP2 Box(int channels)
		{
			var box = new RP2();
			box.Check();
			for (int i = 0; i < channels; i++)
				box.chn.Add(new RP2.Channel(145000000 + i * 12500, 150000000 + i * 25000));
			return box;
		}

		static int Bank(string file)
		{
			// Low bit of byte 9 of a station file; the bank test expects it to be 1 after the
			// first save and 0 after the second.
			return File.ReadAllBytes(file)[9] & 1;
		}

		[Fact]
		public void WriteThenReadGivesSameSettingsAndSwitchesBank()
		{
			string[] files = Stations.Use("st");
			var run = new ParserRun();
			RP2 box = Box(40);
			box.st.frrange = new[] { 145, 150, 158, 166, 166, 166, 166, 166 };
			run.p.SetBox(box);
			Assert.True(run.Save());
			Assert.Equal(1, Bank(files[0]));

			Assert.True(run.Load());
			var read = (RP2)run.p.GetBox();
			Assert.Equal(box.st.frrange, read.st.frrange);
			Assert.Equal(box.chn.Select(c => c.Rx + "/" + c.Tx), read.chn.Select(c => c.Rx + "/" + c.Tx));

			// Relies on GetBox returning the parser's own box: the next save writes 39 channels
			// without another SetBox.
			read.chn.RemoveAt(0);
			Assert.True(run.Save());
			Assert.Equal(0, Bank(files[0]));
			Assert.True(run.Load());
			Assert.Equal(39, ((RP2)run.p.GetBox()).chn.Count);
			Assert.DoesNotContain(1002, run.errors);
		}

		[Fact]
		public void RangeOutsideStationBandIsRefused()
		{
			Stations.Use("st");
			var run = new ParserRun();
			RP2 box = Box(2);
			// Unlike the first test's table, which tops out at 166, this one reaches 175; Save
			// must return false and record code 52.
			box.st.frrange = new[] { 145, 150, 166, 175, 175, 175, 175, 175 };
			run.p.SetBox(box);
			Assert.False(run.Save());
			Assert.Contains(52, run.errors);
		}

		[Fact]
		public void NoStationEndsInError1()
		{
			Stations.Use();
			var run = new ParserRun();
			Assert.False(run.Load());
			Assert.Contains(1, run.errors);
			run.saved = null;
			// The return value of BeginSave is not checked here, only that OnSave reports false.
			run.p.BeginSave("");
			Stations.Wait(() => run.saved != null);
			Assert.False(run.saved.Value);
		}

		[Fact]
		public void SignedWriteIsCheckedOnRead()
		{
			Stations.Use("st");
			var run = new ParserRun();
			var key = new RSACryptoServiceProvider(1024);
			run.p.SetKey(77, key);
			run.p.SetBox(Box(5));
			Assert.True(run.Save());

			run.answer = new RSACryptoServiceProvider();
			// Only the public half is handed back, and that is enough for the read to pass the
			// check on data signed under key 77.
			run.answer.FromXmlString(key.ToXmlString(false));
			Assert.True(run.Load());
			Assert.Contains(77, run.keys);
			Assert.DoesNotContain(1002, run.errors);
			Assert.DoesNotContain(1001, run.errors);

			// An unrelated key must record 1002 yet still let Load succeed; a null answer must
			// record 1001 instead.
			run.answer = new RSACryptoServiceProvider(1024);
			Assert.True(run.Load());
			Assert.Contains(1002, run.errors);

			run.answer = null;
			run.errors.Clear();
			Assert.True(run.Load());
			Assert.Contains(1001, run.errors);
		}

		[Fact]
		public void FirmwareWarningsOfControlBlock()
		{
			string[] files = Stations.Use("st");
			var run = new ParserRun();
			Assert.True(run.Load());
			Assert.DoesNotContain(120, run.errors);

			foreach (byte[] fw in new[] { new byte[] { 0xFF, 0xFF }, new byte[] { 7, 0 } })
			{
				// Each pass rewrites the two bytes at 0xF8 and 0xF9 past offset 20 of the first
				// file and expects code 120, which the untouched file did not raise.
				byte[] mem = File.ReadAllBytes(files[0]);
				mem[20 + 0xF8] = fw[0];
				mem[20 + 0xF9] = fw[1];
				File.WriteAllBytes(files[0], mem);
				run.errors.Clear();
				Assert.True(run.Load());
				Assert.Contains(120, run.errors);
			}
		}

		[Fact]
		public void RadioInfoNamesRP02Stations()
		{
			string[] files = Stations.Use("a", "b");
			var run = new ParserRun();
			// Resets infoOk, starts GetRadioInfo and blocks until OnGetInfo fires, then returns
			// its success flag.
			Func<bool> ask = () =>
			{
				run.infoOk = null;
				Assert.True(run.p.GetRadioInfo(""));
				Stations.Wait(() => run.infoOk != null);
				return run.infoOk.Value;
			};
			Assert.True(ask());
			Assert.StartsWith("1:RP#02 №100", run.info);
			Assert.Contains("\n2:RP#02 №100", run.info);
			Assert.Contains("№1001, диапазон 145-174 МГц", run.info);

			foreach (string f in files)
			{
				byte[] mem = File.ReadAllBytes(f);
				// Overwriting byte 5 of both files must make the query fail with the no-RP#02
				// message, which differs from the message for no device at all.
				mem[5] = (byte)'3';
				File.WriteAllBytes(f, mem);
			}
			Assert.False(ask());
			Assert.Equal("Устройство c прошивкой RP#02 не обнаружено.", run.info);

			Stations.Use();
			Assert.False(ask());
			Assert.Equal("Устройство не обнаружено.", run.info);
		}

		[Fact]
		public void XmlRoundTrip()
		{
			var p = new parser();
			RP2 box = Box(3);
			box.st.frrange = new[] { 150, 158, 166, 175, 175, 175, 175, 175 };
			box.chn[0] = new RP2.Channel(150012500, 151000000);
			p.SetBox(box);
			var doc = new XmlDocument();
			XmlNode node = null;
			Assert.Equal(0, p.SaveXML(doc, ref node));
			// SaveXML returns a detached node; it is wrapped in a Dalrerio root so that Search can
			// find it in the document.
			XmlElement root = doc.CreateElement("Dalrerio");
			root.AppendChild(node);
			doc.AppendChild(root);

			var q = new parser();
			XmlNode found = null;
			Assert.True(q.Search(doc, ref found));
			Assert.Equal(0, q.LoadXML(found));
			var read = (RP2)q.GetBox();
			Assert.Equal(box.st.frrange, read.st.frrange);
			Assert.Equal(150012500, read.chn[0].Rx);
			Assert.Equal(3, read.chn.Count);

			((XmlElement)found.SelectSingleNode("Channel")).SetAttribute("Rx", "abc");
			Assert.True(q.LoadXML(found) < 0);
			Assert.Equal(2, ((RP2)q.GetBox()).chn.Count);
		}

		[Fact]
		public void CheckAndChangeRange()
		{
			var box = new RP2();
			for (int i = 0; i < 100; i++)
				box.chn.Add(new RP2.Channel(100000000, 200000000));
			// 100 channels at 100/200 MHz: Check trims the list to 96, clamps each channel into
			// the default 145–174 table and fills frrange with the defaults shown.
			box.Check();
			Assert.Equal(new[] { 145, 149, 165, 174, 174, 174, 174, 174 }, box.st.frrange);
			Assert.Equal(96, box.chn.Count);
			Assert.Equal(145000000, box.chn[0].Rx);
			Assert.Equal(174000000, box.chn[0].Tx);

			var p = new parser();
			p.SetBox(box);
			// Two values are refused; four are accepted and the rest padded with 174, and channel
			// 0, at 145 MHz, is pulled up to the new 150 MHz floor.
			Assert.False(p.ChageRange(new[] { 150, 158 }));
			Assert.True(p.ChageRange(new[] { 150, 158, 166, 170 }));
			Assert.Equal(new[] { 150, 158, 166, 170, 174, 174, 174, 174 }, box.st.frrange);
			Assert.Equal(150000000, box.chn[0].Rx);
		}

		static int Ink(RView view)
		{
			int dark = 0;
			// The preview dialog opens during the Print call below, so this UI timer polls for it
			// every 100 ms. It then re-renders the document through a PreviewPrintController to
			// get page images, counts pixels darker than half brightness on every second column
			// and row, and closes the dialog.
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var dlg = Application.OpenForms.OfType<PrintPreviewDialog>().FirstOrDefault();
				if (dlg == null)
					return;
				timer.Stop();
				var controller = new PreviewPrintController();
				dlg.Document.PrintController = controller;
				dlg.Document.Print();
				foreach (PreviewPageInfo page in controller.GetPreviewPageInfo())
				{
					var bmp = new Bitmap(page.Image);
					for (int x = 0; x < bmp.Width; x += 2)
						for (int y = 0; y < bmp.Height; y += 2)
							if (bmp.GetPixel(x, y).GetBrightness() < 0.5)
								dark++;
				}
				dlg.Close();
			};
			timer.Start();
			Assert.True(view.Print(true, "", "Test"));
			return dark;
		}

		[Fact]
		public void PrintPreviewRendersChannels()
		{
			var view = new RView();
			int empty = Ink(view);
			view.SetBox(Box(30));
			int full = Ink(view);
			Assert.True(empty > 0);
			// Thirty channels must add more than three times the ink of the empty page, which
			// itself must not be blank.
			Assert.True(full > empty * 3, empty + " / " + full);
		}
	}
}
