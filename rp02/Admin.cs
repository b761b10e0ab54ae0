/*
 * Finds an RP#02 radio over IrDA, reads its 64 calibration words into a grid, and writes edited
 * words back. Start launches a search, and the search callback picks the device and opens a
 * socket. The connect callback requests word 0, and each word reply requests the next until word
 * 63 fills the grid. Writing packs the grid into 128 bytes, and the radio's returned data
 * refreshes the grid. Callbacks may run off the UI thread, so their control updates go through Ui,
 * and End reports each outcome through OnEnd.
 */
using System;
using System.Windows.Forms;
using common;

namespace rp02
{
	/// <summary>
	/// Калибровка радиостанции RP#02: чтение, правка и запись 64 калибровочных слов
	/// </summary>
	public class Admin : common.RadioAdmin
	{
		private IrDANet.GACProcessor gac;
		private IrDANet.GACDevice dev = null;
		/// <summary>
		/// Words by address 0-63, filled by read replies and by the radio's answer after a write.
		/// </summary>
		private int[] words = new int[64];
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridView grid;
		private System.Windows.Forms.DataGridViewTextBoxColumn colAddr;
		private System.Windows.Forms.DataGridViewTextBoxColumn colWord;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.IContainer components;

		public override event eSimple OnStart;
		public override event eSimple OnEnd;
		public override event eProgress Progress;

		public Admin()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gac = new IrDANet.GACProcessor(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.grid = new System.Windows.Forms.DataGridView();
			this.colAddr = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colWord = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.button1 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			this.gac.SearchCompleted += new IrDANet.GACProcessor.eSearchCompleted(this.gac_SearchCompleted);
			this.gac.Error += new IrDANet.GACProcessor.eError(this.gac_Error);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(300, 24);
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {this.colAddr, this.colWord});
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Name = "grid";
			this.grid.RowHeadersVisible = false;
			this.grid.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.grid_CellValidating);
			// 
			// colAddr
			// 
			this.colAddr.HeaderText = "Адрес";
			this.colAddr.ReadOnly = true;
			this.colAddr.Width = 60;
			// 
			// colWord
			// 
			this.colWord.HeaderText = "Значение";
			this.colWord.Width = 120;
			// 
			// button1
			// 
			this.button1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.button1.Enabled = false;
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(300, 26);
			this.button1.Text = "Записать в радиостанцию";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// Admin
			// 
			this.Controls.Add(this.grid);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Name = "Admin";
			this.Size = new System.Drawing.Size(300, 400);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		public override bool IsRun
		{
			get
			{
				// dev is read once into a local, so a Stop that clears it between the checks
				// cannot cause a null dereference.
				IrDANet.GACDevice d = dev;
				return d != null && d.Sock != null && d.Sock.IsConnected;
			}
		}

		public override string Port
		{
			get
			{
				IrDANet.GACDevice d = dev;
				return d == null ? "" : d.Name;
			}
		}

		public override void Start()
		{
			// Ignored while a device is held or a search is running, so repeated calls do not
			// start a second session.
			if (dev != null || gac.IsSearch)
			{
				return;
			}
			if (OnStart != null)
			{
				OnStart(this);
			}
			Status("Поиск радиостанции...");
			gac.Clear();
			gac.Search();
		}

		public override void Stop()
		{
			IrDANet.GACDevice d = dev;
			dev = null;
			if (d != null && d.Sock != null)
			{
				d.Sock.Close();
			}
		}

		/// <summary>
		/// Выполняет действие в потоке окна
		/// </summary>
		private void Ui(MethodInvoker action)
		{
			// Before the handle exists there is nothing to marshal to, so the action runs on the
			// calling thread.
			if (IsHandleCreated && InvokeRequired)
			{
				BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		private void Status(string text)
		{
			Ui(delegate { label1.Text = text; });
		}

		private void End(string text)
		{
			Status(text);
			// The write button stays enabled only while the socket is connected.
			Ui(delegate { button1.Enabled = IsRun; });
			if (OnEnd != null)
			{
				OnEnd(this);
			}
		}

		private void ShowWords()
		{
			Ui(delegate
			{
				grid.Rows.Clear();
				for (int i = 0; i < 64; i++)
				{
					grid.Rows.Add(i.ToString(), words[i].ToString());
				}
			});
		}

		/// <summary>
		/// Ошибка поиска или сокета
		/// </summary>
		private void gac_Error(object sender, int code, string mes)
		{
			End("Ошибка: " + mes);
		}

		private void gac_SearchCompleted(object sender, int Number, int newNumber, int oldNumber)
		{
			// The first device whose station program name is RP#02 is taken.
			foreach (int i in gac)
			{
				if (gac[i].PName == "RP#02")
				{
					dev = gac[i];
					break;
				}
			}
			if (dev == null)
			{
				End("Радиостанция с прошивкой RP#02 не найдена.");
				return;
			}
			dev.Sock = new IrDANet.GACSocket();
			dev.Sock.ConnectCompleted += new IrDANet.GACSocket.eConnectCompleted(Sock_ConnectCompleted);
			dev.Sock.OnGetWord += new IrDANet.GACSocket.eGetWord(Sock_OnGetWord);
			dev.Sock.OnSetHKData += new IrDANet.GACSocket.eSetSegment(Sock_OnSetHKData);
			dev.Sock.OnGetHKData += new IrDANet.GACSocket.eGetHKData(Sock_OnGetHKData);
			dev.Sock.OnError += new IrDANet.GACSocket.eError(gac_Error);
			Status("Соединение с " + dev.ToString() + "...");
			// A non-zero return means the connect request failed at once. Clearing dev lets a
			// later Start proceed.
			if (dev.Sock.Connect(dev.DeviceID) != 0)
			{
				dev = null;
				End("Ошибка соединения.");
			}
		}

		private void Sock_ConnectCompleted(object sender, bool res)
		{
			if (res)
			{
				Status("Чтение калибровки...");
				dev.Sock.GetWord(0);
			}
			else
			{
				dev = null;
				End("Ошибка подключения к устройству.");
			}
		}

		private void Sock_OnGetWord(object sender, int address, int word)
		{
			// A reply outside 0-63 is ignored and does not advance the read.
			if (address < 0 || address > 63)
			{
				return;
			}
			words[address] = word;
			if (Progress != null)
			{
				// The reply for address 9 reports 10 of 64 and requests word 10. The reply for 63
				// ends the chain.
				Progress(this, 64, address + 1);
			}
			if (address < 63)
			{
				dev.Sock.GetWord(address + 1);
				return;
			}
			ShowWords();
			End("Калибровка прочитана: " + dev.ToString());
		}

		private void Sock_OnSetHKData(object sender, int seg)
		{
			if (seg >= 0)
			{
				Status("Калибровка записана.");
			}
		}

		private void Sock_OnGetHKData(object sender, byte[] data)
		{
			// Words arrive as low byte then high byte: 0x34, 0x12 gives 4660. A short reply
			// updates only the words it covers.
			for (int i = 0; i < 64 && 2 * i + 1 < data.Length; i++)
			{
				words[i] = data[2 * i] + data[2 * i + 1] * 256;
			}
			ShowWords();
			End("Калибровка записана, ответ радиостанции получен.");
		}

		private void grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			int w;
			// Only the value column is checked. Cancelling keeps the editor open until the text is
			// a whole number from 0 to 65535.
			if (e.ColumnIndex == 1 && !(int.TryParse(e.FormattedValue.ToString(), out w) && w >= 0 && w <= 0xFFFF))
			{
				grid.Rows[e.RowIndex].ErrorText = "Слово от 0 до 65535";
				e.Cancel = true;
			}
			else
			{
				grid.Rows[e.RowIndex].ErrorText = "";
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			grid.EndEdit();
			byte[] data = new byte[128];
			for (int i = 0; i < 64 && i < grid.Rows.Count; i++)
			{
				// Word 4660 is stored as 0x34 then 0x12. Words past the grid's row count stay
				// zero.
				int w = int.Parse(grid.Rows[i].Cells[1].Value.ToString());
				data[2 * i] = (byte)w;
				data[2 * i + 1] = (byte)(w >> 8);
			}
			if (!IsRun || dev.Sock.SetHKData(data) != 0)
			{
				Status("Ошибка посылки команды.");
				return;
			}
			// Stays disabled until End, after the radio answers or fails, re-enables it from
			// IsRun.
			button1.Enabled = false;
			if (OnStart != null)
			{
				OnStart(this);
			}
			Status("Запись калибровки...");
		}
	}
}
