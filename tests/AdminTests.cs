/*
 * Drives the calibration window against station files. The first test plants a byte in a station's
 * memory, waits for the grid to fill, edits one cell and checks the bytes written back. The second
 * runs with an empty station list and checks the status text and the disabled button. All waiting
 * goes through Stations.Wait, which pumps messages while it polls, so events raised on the UI
 * thread are handled during the wait.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using R43_02;
using Xunit;

namespace Tests
{
	public class AdminTests
	{
		/// <summary>
		/// The first Label among the control's children is read as its status line.
		/// </summary>
		static string Status(rp02.Admin admin)
		{
			return admin.Controls.OfType<Label>().First().Text;
		}

		[Fact]
		public void CalibrationIsReadEditedAndWritten()
		{
			string[] files = Stations.Use("st");
			IrDANet.IrDASocket.GetDeviceList(out int error);
			// Puts 77 in the low byte of word 7, at offset 4884 + 2 * 7 = 4898, so that grid row 7
			// must show "77" once the station is read.
			byte[] mem = File.ReadAllBytes(files[0]);
			mem[4884 + 2 * 7] = 77;
			File.WriteAllBytes(files[0], mem);

			var cali = new Calibrate();
			int last = 0, max = 0;
			cali.admin1.Progress += (s, m, v) => { max = m; last = v; };
			cali.Show();
			var grid = Window.Get<DataGridView>(cali.admin1, "grid");
			var button = cali.admin1.Controls.OfType<Button>().First();
			// The grid is full only when all 64 rows exist and the button is enabled again. The
			// Progress handler must have reported both a maximum and a last value of 64.
			Stations.Wait(() => grid.Rows.Count == 64 && button.Enabled);
			Assert.Equal(64, max);
			Assert.Equal(64, last);
			Assert.True(cali.admin1.IsRun);
			Assert.Equal("st", cali.admin1.Port);
			Assert.Equal("77", grid[1, 7].Value);

			// 4660 is 0x1234, so the write must put 0x34 at 4884 + 10 and 0x12 at 4884 + 11 for
			// row 5, low byte first. The planted 77 at 4884 + 14 must survive.
			Window.Type(grid, 1, 5, "4660");
			button.PerformClick();
			Stations.Wait(() => Status(cali.admin1) == "Калибровка записана, ответ радиостанции получен.");
			Assert.Equal("4660", grid[1, 5].Value);
			mem = File.ReadAllBytes(files[0]);
			Assert.Equal(0x34, mem[4884 + 10]);
			Assert.Equal(0x12, mem[4884 + 11]);
			Assert.Equal(77, mem[4884 + 14]);

			cali.Close();
			// Closing the form is expected to end the run, and IsRun turns false only after the
			// close, so the test waits for it.
			Stations.Wait(() => !cali.admin1.IsRun);
		}

		[Fact]
		public void NoStationIsShownToUser()
		{
			// With no names, IRDA_STATIONS is set to an empty string, so the search finds no
			// station.
			Stations.Use();
			var cali = new Calibrate();
			bool ended = false;
			cali.admin1.OnEnd += s => ended = true;
			cali.Show();
			Stations.Wait(() => ended);
			// Messages are pumped once more after OnEnd, so the status label read next is current.
			Application.DoEvents();
			Assert.Equal("Радиостанция с прошивкой RP#02 не найдена.", Status(cali.admin1));
			Assert.False(cali.admin1.IsRun);
			Assert.False(cali.admin1.Controls.OfType<Button>().First().Enabled);
			cali.Close();
		}
	}
}
