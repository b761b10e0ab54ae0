/*
 * Shows an RP#02 range as a label and its channels as an editable grid of MHz values. GetBox turns
 * the grid back into the RP2 object. SetBox and NewBox load an object through Fill. OnChange fires
 * only when a cell value really changes or the channel count drops. Public methods marshal to the
 * UI thread themselves, and Print pages the channel table using the printed counter.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;

namespace rp02
{
	/// <summary>
	/// Отображение и редактирование установок RP#02: диапазон и таблица каналов
	/// </summary>
	public class RView : common.RadioVisualization
	{
		private RP2 box;
		/// <summary>
		/// Holds the cell value captured when editing starts; it is compared at the end to skip
		/// unchanged edits.
		/// </summary>
		private object edited = null;
		/// <summary>
		/// Last known number of channel rows; a lower count after a removal means channels were
		/// deleted.
		/// </summary>
		private int rows = 0;
		/// <summary>
		/// Index of the next channel to print, carried from one page to the next.
		/// </summary>
		private int printed = 0;
		private string title = "";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridView grid;
		private System.Windows.Forms.DataGridViewTextBoxColumn colNum;
		private System.Windows.Forms.DataGridViewTextBoxColumn colRx;
		private System.Windows.Forms.DataGridViewTextBoxColumn colTx;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;

		public override event common.eSimple OnChange;

		public RView()
		{
			InitializeComponent();
			NewBox();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.grid = new System.Windows.Forms.DataGridView();
			this.colNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colRx = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colTx = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 24);
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = true;
			this.grid.AllowUserToDeleteRows = true;
			this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {this.colNum, this.colRx, this.colTx});
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Name = "grid";
			this.grid.RowHeadersWidth = 24;
			this.grid.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.grid_CellValidating);
			this.grid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.grid_CellBeginEdit);
			this.grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellEndEdit);
			this.grid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.grid_RowsRemoved);
			this.grid.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.grid_ControlRemoved);
			// 
			// colNum
			// 
			this.colNum.HeaderText = "№";
			this.colNum.ReadOnly = true;
			this.colNum.Width = 50;
			this.colNum.ToolTipText = "Номер канала";
			// 
			// colRx
			// 
			this.colRx.HeaderText = "Приём, МГц";
			this.colRx.Width = 150;
			this.colRx.ToolTipText = "Частота приёма, МГц";
			// 
			// colTx
			// 
			this.colTx.HeaderText = "Передача, МГц";
			this.colTx.Width = 150;
			this.colTx.ToolTipText = "Частота передачи, МГц";
			// 
			// RView
			// 
			this.Controls.Add(this.grid);
			this.Controls.Add(this.label1);
			this.Name = "RView";
			this.Size = new System.Drawing.Size(400, 250);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		public override bool ShowHint
		{
			get
			{
				return toolTip1.Active;
			}
			set
			{
				toolTip1.Active = value;
				grid.ShowCellToolTips = value;
				toolTip1.SetToolTip(label1, value ? "Диапазон рабочих частот радиостанции" : null);
			}
		}

		static string MHz(int hz)
		{
			// 145500000 Hz prints as "145.5000".
			return (hz / 1000000.0).ToString("0.0000", CultureInfo.InvariantCulture);
		}

		static bool ParseMHz(object v, out int hz)
		{
			double f;
			hz = 0;
			// Comma or dot is accepted as the decimal separator. The 0-2000 MHz limit also keeps
			// the Hz result within int.
			if (v == null || !double.TryParse(v.ToString().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out f) || f < 0 || f > 2000)
			{
				return false;
			}
			// Rounding keeps a product such as 145099999.9999 from being truncated to 145099999.
			hz = (int)Math.Round(f * 1000000);
			return true;
		}

		string RangeText()
		{
			int[] r = box.st.frrange;
			// The default range gives "Диапазон: 145 - 174 МГц (поддиапазоны 145-149, 149-165,
			// 165-174)".
			return "Диапазон: " + r[0] + " - " + r[7] + " МГц (поддиапазоны " + r[0] + "-" + r[1] + ", " + r[1] + "-" + r[2] + ", " + r[2] + "-" + r[3] + ")";
		}

		/// <summary>
		/// Показывает установки (из любого потока)
		/// </summary>
		private void Fill()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(Fill));
				return;
			}
			rows = 0;
			grid.Rows.Clear();
			for (int i = 0; i < box.chn.Count; i++)
			{
				grid.Rows.Add((i + 1).ToString(), MHz(box.chn[i].Rx), MHz(box.chn[i].Tx));
			}
			// rows matches the new count, so the removal check queued by Clear sees no drop, and
			// loading raises no OnChange.
			rows = box.chn.Count;
			label1.Text = RangeText();
		}

		public override object GetBox()
		{
			if (InvokeRequired)
			{
				return Invoke(new Func<object>(GetBox));
			}
			box.chn.Clear();
			foreach (DataGridViewRow row in grid.Rows)
			{
				int rx, tx;
				if (row.IsNewRow)
				{
					continue;
				}
				bool hasRx = ParseMHz(row.Cells[1].Value, out rx), hasTx = ParseMHz(row.Cells[2].Value, out tx);
				if (hasRx || hasTx)
				{
					// A row with only one valid frequency uses it for both. For example, Rx 145.5
					// with a blank Tx gives two 145500000 values; rows with neither frequency are
					// dropped.
					box.chn.Add(new RP2.Channel(hasRx ? rx : tx, hasTx ? tx : rx));
				}
			}
			return box;
		}

		public override bool SetBox(object obj)
		{
			if (!(obj is RP2))
			{
				return false;
			}
			// Any other object makes this return false and keeps the current box.
			box = (RP2)obj;
			Fill();
			return true;
		}

		public override bool NewBox()
		{
			RP2 b = new RP2();
			// A new RP2 has a zero range, so Check fills in the default range.
			b.Check();
			return SetBox(b);
		}

		public override void EndEdit()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(EndEdit));
				return;
			}
			grid.EndEdit();
		}

		private void grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			int hz;
			string s = e.FormattedValue == null ? "" : e.FormattedValue.ToString();
			// Blank cells pass, so a channel may have just one frequency.
			if (e.ColumnIndex > 0 && s != "" && !ParseMHz(s, out hz))
			{
				grid.Rows[e.RowIndex].ErrorText = "Частота в МГц, например 145.5000";
				e.Cancel = true;
			}
			else
			{
				grid.Rows[e.RowIndex].ErrorText = "";
			}
		}

		/// <summary>
		/// Правка окончена (и отменена по Esc): редактор убран из таблицы, отметка об ошибке тоже
		/// </summary>
		private void grid_ControlRemoved(object sender, ControlEventArgs e)
		{
			if (grid.CurrentRow != null)
			{
				grid.CurrentRow.ErrorText = "";
			}
		}

		private void grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			edited = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
		}

		private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewRow row = grid.Rows[e.RowIndex];
			// This case is rechecked after the grid settles and handled only if the row has become
			// a channel row.
			if (row.IsNewRow)
			{
				// Mono puts the row for a new channel, with what was typed into it, in the grid after this event
				BeginInvoke(new MethodInvoker(delegate
				{
					if (e.RowIndex < ChannelRows())
					{
						grid_CellEndEdit(sender, e);
					}
				}));
				return;
			}
			// Leaving a cell without changing it raises no OnChange.
			if (object.Equals(row.Cells[e.ColumnIndex].Value, edited))
			{
				return;
			}
			if (row.Cells[0].Value == null)
			{
				// Numbers a freshly added channel: row index 4 gets "5".
				row.Cells[0].Value = (e.RowIndex + 1).ToString();
			}
			rows = ChannelRows();
			Changed();
		}

		/// <summary>
		/// Число строк каналов (без строки для нового канала)
		/// </summary>
		private int ChannelRows()
		{
			return grid.Rows.Count - (grid.AllowUserToAddRows ? 1 : 0);
		}

		private void grid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			// counted once the grid is done: Mono also drops and brings back its row for a new channel
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(RowsDeleted));
			}
		}

		private void RowsDeleted()
		{
			int n = ChannelRows();
			// Only a drop below the last known count counts as a deletion.
			if (n >= rows)
			{
				return;
			}
			rows = n;
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (!row.IsNewRow)
				{
					// All rows are renumbered, so deleting row 2 of 5 leaves rows numbered 1-4.
					row.Cells[0].Value = (row.Index + 1).ToString();
				}
			}
			Changed();
		}

		private void Changed()
		{
			if (OnChange != null)
			{
				OnChange(this);
			}
		}

		/// <summary>
		/// Печать: заголовок, диапазон и таблица каналов
		/// </summary>
		public override bool Print(bool preview, string printer, string Tittle)
		{
			// Collects grid edits into box, because the pages are drawn from box.
			GetBox();
			title = Tittle;
			PrintDocument doc = new PrintDocument();
			doc.DocumentName = Tittle;
			if (printer != null && printer != "" && printer != "*")
			{
				doc.PrinterSettings.PrinterName = printer;
			}
			// printed is reset on each print run, so printing after a preview starts again at
			// channel 1.
			doc.BeginPrint += delegate { printed = 0; };
			doc.PrintPage += new PrintPageEventHandler(PrintPage);
			try
			{
				if (preview)
				{
					PrintPreviewDialog dlg = new PrintPreviewDialog();
					dlg.Document = doc;
					dlg.ShowDialog();
				}
				else
				{
					doc.Print();
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			Font head = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
			Font text = new Font(FontFamily.GenericSansSerif, 10);
			float x = e.MarginBounds.Left, y = e.MarginBounds.Top, h = text.GetHeight(g) + 4;
			// The title and range appear on the first page only; the column header repeats on
			// every page.
			if (printed == 0)
			{
				g.DrawString(title, head, Brushes.Black, x, y);
				y += head.GetHeight(g) + 8;
				g.DrawString(RangeText(), text, Brushes.Black, x, y);
				y += 2 * h;
			}
			g.DrawString("№", text, Brushes.Black, x, y);
			g.DrawString("Приём, МГц", text, Brushes.Black, x + 60, y);
			g.DrawString("Передача, МГц", text, Brushes.Black, x + 220, y);
			y += h;
			g.DrawLine(Pens.Black, x, y, x + 380, y);
			y += 4;
			// A row is drawn only while a full row still fits above the bottom margin.
			while (printed < box.chn.Count && y + h <= e.MarginBounds.Bottom)
			{
				g.DrawString((printed + 1).ToString(), text, Brushes.Black, x, y);
				g.DrawString(MHz(box.chn[printed].Rx), text, Brushes.Black, x + 60, y);
				g.DrawString(MHz(box.chn[printed].Tx), text, Brushes.Black, x + 220, y);
				printed++;
				y += h;
			}
			e.HasMorePages = printed < box.chn.Count;
		}
	}
}
