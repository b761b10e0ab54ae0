/*
 * Checks that a signed file made with an unknown key number makes the program fetch that key.
 * Update.exe and an update folder are placed beside the host, and a key file is published in a
 * temp folder named through KEY_SITE. After saving signed with key 4343 and reopening, keys.xml
 * must list 4343 and the fetched file must match the published one, and the finally block removes
 * what the test created.
 */
using System;
using System.IO;
using System.Windows.Forms;
using R43_02;
using Xunit;

namespace Tests
{
	public class UpdateTests
	{
		[Fact]
		public void SignedFileFetchesUnknownKey()
		{
			// the program's folder is the test host's: Update.exe and update\ go beside it
			string dir = Application.StartupPath;
			string update = Path.Combine(dir, "Update.exe"), fetched = Path.Combine(dir, "Keys", "public", "key4343.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.exe"), update, true);
			Directory.CreateDirectory(Path.Combine(dir, "update"));
			string site = Path.GetDirectoryName(Window.TempFile("x"));
			File.WriteAllText(Path.Combine(site, "key4343.xml"), "<Dalrerio>published key</Dalrerio>");
			Environment.SetEnvironmentVariable("KEY_SITE", site);
			try
			{
				Form1 f = Window.Start(true);
				Window.Answer<Param>(p => p.checkEdit2.Checked = true, DialogResult.OK);
				Window.Click(f, "biParameter");
				Window.SaveSignedAndOpen(f, 4343);
				f.Close();

				Assert.Contains("<Num>4343</Num>", File.ReadAllText(Path.Combine(dir, "update", "keys.xml")));
				Assert.Equal("<Dalrerio>published key</Dalrerio>", File.ReadAllText(fetched));
			}
			finally
			{
				File.Delete(update);
				File.Delete(fetched);
				Directory.Delete(Path.Combine(dir, "update"), true);
			}
		}
	}
}
