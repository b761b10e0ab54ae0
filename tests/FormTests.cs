/*
 * Drives Form1 as a user would, by clicking bar items, typing into the channel grid and answering
 * dialogs. Window.Answer has to be armed before the click that opens a modal form, because the
 * click returns only after that form closes. Its timer runs inside the modal loop, finds the form
 * and answers it. Private fields are reached by name through reflection. Most tests start with
 * Window.Start(true), which deletes settings.xml. Before Close they set the title to "x", so that
 * a trailing "*" does not bring up the save question that the last test answers with No.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Evvorio.Cryptography;
using R43_02;
using Xunit;

namespace Tests
{
	/// <summary>Form1 as a user drives it: bar items clicked, dialogs answered.</summary>
	public static class Window
	{
		public static T Get<T>(object o, string name)
		{
			// The field is looked up on the runtime type, public or not. A misspelt name makes
			// GetField return null, and the GetValue call then throws NullReferenceException.
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static string Settings
		{
			get { return Path.Combine(Application.LocalUserAppDataPath, "settings.xml"); }
		}

		/// <summary>Starts the window; fresh = a first start, with no settings.</summary>
		public static Form1 Start(bool fresh)
		{
			// Deleting the per-user settings makes the next Form1 behave as on a first start.
			// Keys\public is created beside the executable before the form is built.
			if (fresh && System.IO.File.Exists(Settings))
				System.IO.File.Delete(Settings);
			Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Keys", "public"));
			var f = new Form1();
			f.Show();
			// DoEvents lets handlers queued by Show run before the test touches the form.
			Application.DoEvents();
			return f;
		}

		public static void Click(Form1 f, string item)
		{
			Get<BarItem>(f, item).PerformClick();
			Application.DoEvents();
		}

		/// <summary>Answers the next modal form that match accepts, when it shows.</summary>
		public static void Answer(Func<Form, bool> match, Action<Form> act)
		{
			// The Windows Forms Timer ticks on the UI thread, so it keeps firing inside the modal
			// loop of the dialog the next click opens, polling every 50 ms.
			var t = new Timer { Interval = 50 };
			t.Tick += (s, e) =>
			{
				// LastOrDefault takes the most recently opened visible form that matches.
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && match(x));
				if (f == null)
					return;
				// The timer is stopped before act runs, so each Answer call answers exactly one
				// form.
				t.Stop();
				act(f);
			};
			t.Start();
		}

		public static void Answer<T>(Action<T> act, DialogResult result) where T : Form
		{
			// Setting DialogResult on a modal form closes it with that result.
			Answer(f => f is T, f => { act((T)f); f.DialogResult = result; });
		}

		/// <summary>Answers a file dialog with a path.</summary>
		public static void File(Form1 f, string dialog, string path)
		{
			// FileName is preset on the dialog component. The dialog window, matched by its class
			// name DialogForm, is then accepted through its AcceptButton.
			Get<FileDialog>(f, dialog).FileName = path;
			Answer(x => x.GetType().Name == "DialogForm", x => ((Button)x.AcceptButton).PerformClick());
		}

		/// <summary>Answers a message box with the button of that result.</summary>
		public static void Message(DialogResult result)
		{
			// A button matches by its DialogResult or by its text with "&" removed, for example
			// "No" for DialogResult.No.
			Answer(x => x.GetType().Name == "MessageBoxForm", x => x.Controls.OfType<Button>().First(b => b.DialogResult == result || b.Text.Replace("&", "") == result.ToString()).PerformClick());
		}

		/// <summary>Types a text into a cell of a grid; false when the grid refuses it.</summary>
		public static bool Type(DataGridView grid, int column, int row, string text)
		{
			grid.CurrentCell = grid[column, row];
			grid.BeginEdit(true);
			grid.EditingControl.Text = text;
			// EndEdit returns false when cell validation cancels the commit, and the editor then
			// stays open.
			return grid.EndEdit();
		}

		public static string[] Messages(Form1 f)
		{
			var items = Get<DevExpress.XtraEditors.ImageListBoxControl>(f, "listBox1").Items;
			return Enumerable.Range(0, items.Count).Select(i => items[i].ToString()).ToArray();
		}

		public static rp02.RP2 Box(Form1 f)
		{
			return (rp02.RP2)Get<rp02.RView>(f, "rView1").GetBox();
		}

		/// <summary>Saves the settings signed with a personal key of the test's own, then opens the file again from the recent list.</summary>
		public static void SaveSignedAndOpen(Form1 f, int num)
		{
			// A fresh private key named Мастер carries num as its key number, so a reopened file
			// names key{num}.xml as the public key it needs.
			Get<Digest>(f, "privateKey").SetKeys(new RSACryptoServiceProvider(1024).ToXmlString(true), "Мастер", "Тест", "", DateTime.Now, false, num);
			File(f, "sfd", TempFile("signed.xml"));
			Click(f, "mbSaveAs");
			// Index 0 of the recent list is the file just saved, since Save As puts it first.
			Get<BarListItem>(f, "BarListItem1").ItemIndex = 0;
			Click(f, "BarListItem1");
		}

		public static string TempFile(string name)
		{
			// Each call gets a new folder, so repeated names such as one.xml never meet an earlier
			// file.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}
	}

	public class FormTests
	{
		static Form1 WithChannels(int n)
		{
			Form1 f = Window.Start(true);
			var box = new rp02.RP2();
			box.Check();
			for (int i = 0; i < n; i++)
				box.chn.Add(new rp02.RP2.Channel(146000000 + i * 25000, 146000000 + i * 25000));
			Window.Get<rp02.RView>(f, "rView1").SetBox(box);
			return f;
		}

		[Fact]
		public void NewClearsSettingsAndMarksTitle()
		{
			Form1 f = WithChannels(3);
			Window.Click(f, "mbNew");
			Assert.Empty(Window.Box(f).chn);
			Assert.EndsWith("*", f.Text);
			Assert.Equal("Новые установки.", Window.Messages(f)[0]);
			f.Text = "x";
			f.Close();
		}

		[Fact]
		public void EditingChannelMarksTitle()
		{
			Form1 f = WithChannels(2);
			var grid = Window.Get<DataGridView>(Window.Get<rp02.RView>(f, "rView1"), "grid");
			// The text is in MHz with a comma as the decimal mark: "150,5" must give 150500000 Hz.
			Window.Type(grid, 1, 0, "150,5");
			Assert.EndsWith("*", f.Text);
			Assert.Equal(150500000, Window.Box(f).chn[0].Rx);

			// a row deleted as with the Delete key
			f.Text = "x";
			grid.CurrentCell = grid[1, 1];
			grid.Rows[1].Selected = true;
			// ProcessDeleteKey is not public. Invoking it removes the selected row as the key
			// would, leaving one channel.
			typeof(DataGridView).GetMethod("ProcessDeleteKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { Keys.Delete });
			Application.DoEvents();
			Assert.EndsWith("*", f.Text);
			Assert.Single(Window.Box(f).chn);

			// a channel typed into the row for a new one
			f.Text = "x";
			// Row 1 is now the row for a new channel. Typing 151 into column 2 adds a channel
			// numbered 2 whose Tx is 151000000.
			Window.Type(grid, 2, 1, "151");
			Application.DoEvents();
			Assert.EndsWith("*", f.Text);
			Assert.Equal("2", grid[0, 1].Value);
			Assert.Equal(151000000, Window.Box(f).chn[1].Tx);
			f.Text = "x";
			f.Close();
		}

		[Fact]
		public void BadFrequencyMarkGoesWhenEditIsCancelled()
		{
			Form1 f = WithChannels(1);
			var grid = Window.Get<DataGridView>(Window.Get<rp02.RView>(f, "rView1"), "grid");
			// Row 1 is the row for a new channel. "abc" fails validation, EndEdit returns false,
			// and the row gets an error text.
			Assert.False(Window.Type(grid, 1, 1, "abc"));
			Assert.NotEqual("", grid.Rows[1].ErrorText);

			// Esc
			typeof(DataGridView).GetMethod("ProcessEscapeKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { Keys.Escape });
			Application.DoEvents();
			// Escape cancels the edit, and no row keeps an error text.
			Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal("", r.ErrorText));
			f.Text = "x";
			f.Close();
		}

		[Fact]
		public void SaveAsThenOpenReadsBack()
		{
			Form1 f = WithChannels(3);
			string path = Window.TempFile("one.xml");
			Window.File(f, "sfd", path);
			Window.Click(f, "mbSaveAs");
			Assert.EndsWith("one.xml", f.Text);
			Assert.Equal("Записан: " + path, Window.Messages(f)[0]);
			Assert.Equal(path, Window.Get<BarListItem>(f, "BarListItem1").Strings[0]);

			Window.Click(f, "mbNew");
			Window.File(f, "ofd", path);
			Window.Click(f, "mbOpen");
			Assert.Equal(3, Window.Box(f).chn.Count);
			// The newest message is first: "без подписи." at index 0 comes after "Открыт:" at
			// index 1.
			Assert.Equal(path + " без подписи.", Window.Messages(f)[0]);
			Assert.Equal("Открыт: " + path, Window.Messages(f)[1]);

			// Save writes to the file that is open
			Window.Get<rp02.RView>(f, "rView1").SetBox(new rp02.RP2 { st = Window.Box(f).st });
			Window.Click(f, "mbSave");
			Assert.Equal("Записан: " + path, Window.Messages(f)[0]);
			Window.Click(f, "mbNew");
			Window.Get<BarListItem>(f, "BarListItem1").ItemIndex = 0;
			Window.Click(f, "BarListItem1");
			Assert.Empty(Window.Box(f).chn);
			Assert.Equal("Открыт: " + path, Window.Messages(f)[1]);
			f.Close();
		}

		[Fact]
		public void OpenTellsWhatFileIs()
		{
			Form1 f = Window.Start(true);
			var list = Window.Get<BarListItem>(f, "BarListItem1");
			// Writes text to a new temp file, makes it the only recent entry, opens it from there,
			// and returns the messages.
			Func<string, string, string[]> open = (name, text) =>
			{
				string path = Window.TempFile(name);
				System.IO.File.WriteAllText(path, text);
				list.Strings.Clear();
				list.Strings.Add(path);
				list.ItemIndex = 0;
				Window.Click(f, "BarListItem1");
				return Window.Messages(f);
			};
			// Well-formed XML with no Radiostation element is refused as not a settings file.
			Assert.EndsWith("не является файлом установок.", open("a.xml", "<Dalrerio><Other/></Dalrerio>")[0]);
			// A version 1 file still loads its range, with a note at index 2 starting "В Файле".
			string[] m = open("b.xml", "<Dalrerio><Radiostation type=\"RP#\" version=\"1\"><Range>150,158,166,175,175,175,175,175</Range></Radiostation></Dalrerio>");
			Assert.StartsWith("В Файле", m[2]);
			Assert.Equal(150, Window.Box(f).st.frrange[0]);
			// Text that is not XML reports a load error instead of throwing.
			Assert.StartsWith("Ошибка при загрузке файла", open("c.xml", "not xml")[0]);

			// a file signed with a personal key whose public key is not here
			Window.SaveSignedAndOpen(f, 4242);
			Assert.Contains("подписан Мастер. Для проверки подписи небходим файл http://www.vendor.example/uniprog/key4242.xml", Window.Messages(f)[0]);
			f.Close();
		}

		[Fact]
		public void ChangeRangeAppliesEachPreset()
		{
			// Each row gives the expected frrange[0..3]. frrange[7] must equal frrange[3].
			int[][] presets =
			{
				new[] { 145, 149, 165, 174 }, new[] { 145, 150, 150, 158 }, new[] { 145, 150, 158, 166 }, new[] { 145, 150, 166, 175 },
				new[] { 150, 158, 158, 166 }, new[] { 150, 158, 166, 175 }, new[] { 158, 166, 166, 175 }, new[] { 145, 158, 158, 175 },
			};
			Form1 f = WithChannels(1);
			for (int i = 0; i < presets.Length; i++)
			{
				// The loop variable is copied because the lambda runs later from the timer, and a
				// for loop's i is one variable shared by all iterations.
				int index = i;
				Window.Answer<diap>(d => d.comboBox1.SelectedIndex = index, DialogResult.OK);
				Window.Click(f, "mbChange");
				rp02.RP2 box = Window.Box(f);
				Assert.Equal(presets[i], box.st.frrange.Take(4).ToArray());
				Assert.Equal(presets[i][3], box.st.frrange[7]);
				// Channel 0 must be moved inside the new range. For the first preset that means Rx
				// between 145000000 and 174000000.
				Assert.InRange(box.chn[0].Rx, presets[i][0] * 1000000, presets[i][3] * 1000000);
			}
			f.Close();
		}

		[Fact]
		public void PrintShowsPreview()
		{
			Form1 f = WithChannels(5);
			PrintPreviewDialog shown = null;
			Window.Answer<PrintPreviewDialog>(d => shown = d, DialogResult.OK);
			Window.Click(f, "mbPrint");
			Assert.NotNull(shown);
			Assert.Equal("Программатор для Р43(302)", shown.Document.DocumentName);
			f.Close();
		}

		[Fact]
		public void FindReadAndWriteThroughStation()
		{
			// mbImport writes the four channels to station "st" and reports "Записано.", with 8 as
			// the progress maximum. After mbNew, mbExport reads them back and marks the title.
			Stations.Use("st");
			Form1 f = WithChannels(4);
			Window.Click(f, "mbImport");
			Stations.Wait(() => Window.Messages(f)[0] == "Записано.");
			Assert.Equal(8, Window.Get<DevExpress.XtraEditors.Repository.RepositoryItemProgressBar>(f, "repositoryItemProgressBar1").Maximum);

			Window.Click(f, "mbNew");
			Window.Click(f, "mbExport");
			Stations.Wait(() => Window.Messages(f)[0] == "Прочитано.");
			Assert.Equal(4, Window.Box(f).chn.Count);
			Assert.EndsWith("*", f.Text);

			Window.Click(f, "mbFind");
			// The search lists the first station as "1:RP#02 №1000".
			Stations.Wait(() => Window.Messages(f)[0].StartsWith("1:RP#02 №1000"));
			f.Text = "x";
			f.Close();
		}

		[Fact]
		public void ParametersReopenLastFileAtNextStart()
		{
			Form1 f = WithChannels(2);
			string path = Window.TempFile("last.xml");
			Window.File(f, "sfd", path);
			Window.Click(f, "mbSaveAs");
			// Ticking checkEdit1 in Param is expected to make the next start reopen the last file.
			Window.Answer<Param>(p => p.checkEdit1.Checked = true, DialogResult.OK);
			Window.Click(f, "biParameter");
			f.Close();

			// Start(false) keeps settings.xml, so the saved parameters and recent list are used.
			Form1 g = Window.Start(false);
			Assert.Contains("Открыт: " + path, Window.Messages(g));
			Assert.Equal(2, Window.Box(g).chn.Count);
			g.Close();
		}

		[Fact]
		public void CertificatesCanDropPersonalKey()
		{
			Form1 f = Window.Start(true);
			// The form's settings get a personal key 9 and a public key 5. Digest holds a private
			// key for 9 set with true as its sixth argument.
			var stn = Window.Get<Form1.Settings>(f, "stn");
			var mine = new Form1.Key("Мой", "key9pr.xml", true, 9, "Я", "", "");
			stn.PrivateKeys.Add(mine);
			stn.PrivateKey = mine;
			stn.PublicKeys.Add(new Form1.Key("Чужой", "key5.xml", false, 5, "Он", "", ""));
			Window.Get<Digest>(f, "privateKey").SetKeys(new RSACryptoServiceProvider(1024).ToXmlString(true), "Мой", "Я", "", DateTime.Now, true, 9);
			string[] publicKeys = null;
			Window.Answer<Cert>(c =>
			{
				var lists = c.Controls.OfType<ListBox>().First();
				publicKeys = lists.Items.Cast<object>().Select(o => o.ToString()).ToArray();
				// Choosing index 0 in the combo drops the personal key. The list then shows only
				// the other party's public key.
				c.Controls.OfType<ComboBox>().First().SelectedIndex = 0;
			}, DialogResult.OK);
			Window.Click(f, "biCert");
			Assert.Single(publicKeys);
			Assert.Contains("Чужой", publicKeys[0]);
			Assert.Equal("Отказ от личной подписи", Window.Messages(f)[0]);
			Assert.Equal("", Window.Get<Digest>(f, "privateKey").KeyName);
			Assert.Equal("", stn.PrivateKey.Name);
			// Without a personal key, the calibration item is hidden.
			Assert.Equal(BarItemVisibility.Never, Window.Get<BarItem>(f, "mbCalibrate").Visibility);
			f.Close();
		}

		[Fact]
		public void HiddenCalibrateAnswersNoShortcut()
		{
			Form1 f = Window.Start(true);
			int opened = 0;
			Window.Answer<Calibrate>(c => opened++, DialogResult.Cancel);
			Action f12 = () =>
			{
				// 0x100 is WM_KEYDOWN. PreProcessMessage runs shortcut handling as a real F12
				// press would.
				Message key = Message.Create(f.Handle, 0x100, (IntPtr)Keys.F12, IntPtr.Zero);
				f.PreProcessMessage(ref key);
				Application.DoEvents();
			};
			f12();
			Assert.Equal(0, opened);

			// with a key that has D, Form1 shows the item and its shortcut works again
			Window.Get<BarItem>(f, "mbCalibrate").Visibility = BarItemVisibility.Always;
			f12();
			Assert.Equal(1, opened);
			f.Close();
		}

		[Fact]
		public void AboutShowsParserDescription()
		{
			Form1 f = Window.Start(true);
			string text = null;
			Window.Answer<About>(a => text = a.label3.Text, DialogResult.OK);
			Window.Click(f, "mbAbout");
			Assert.Contains("RP#02", text);
			f.Close();
		}

		[Fact]
		public void PanelsToggleAndComeBackAtNextStart()
		{
			Form1 f = Window.Start(true);
			var window = Window.Get<BarDockWindow>(f, "barDockWindow1");
			Window.Click(f, "mbMessage");
			// Each click of mbMessage toggles the message panel. The third click hides it again
			// for the restart check.
			Assert.False(window.DockWindowVisible);
			Window.Click(f, "mbMessage");
			Assert.True(window.DockWindowVisible);
			Window.Click(f, "mbMessage");

			// the toolbars list of the View menu
			var menu = (MenuStrip)Window.Get<BarDockControl>(f, "barDockControl1").Controls.OfType<MenuStrip>().First();
			var view = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "&Вид");
			// Unticking Стандартная in the View menu's toolbar list hides bar2.
			view.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Стандартная").PerformClick();
			Assert.False(Window.Get<Bar>(f, "bar2").Visible);

			f.Size = new System.Drawing.Size(640, 480);
			f.Text += " *";
			// The trailing "*" makes exit ask about saving. Answering No closes without writing
			// the file.
			Window.Message(DialogResult.No);
			Window.Click(f, "mpExit");
			Assert.True(f.IsDisposed || !f.Visible);

			// The size, the hidden toolbar and the hidden message panel with mbMessage not pressed
			// all come back from settings.
			Form1 g = Window.Start(false);
			Assert.Equal(new System.Drawing.Size(640, 480), g.Size);
			Assert.False(Window.Get<Bar>(g, "bar2").Visible);
			Assert.False(Window.Get<BarDockWindow>(g, "barDockWindow1").DockWindowVisible);
			Assert.False(Window.Get<BarButtonItem>(g, "mbMessage").Down);
			g.Close();
		}
	}
}
