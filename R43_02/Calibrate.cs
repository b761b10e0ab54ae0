/*
 * Dialog hosting the calibration control. Showing the window starts the radio search, and closing
 * it stops the session.
 */
using System;
using System.Windows.Forms;

namespace R43_02
{
	/// <summary>
	/// Калибровка радиостанции: окно с rp02.Admin, запуск при показе, остановка при закрытии
	/// </summary>
	public class Calibrate : System.Windows.Forms.Form
	{
		public rp02.Admin admin1;
		private System.Windows.Forms.ProgressBar progressBar1;

		public Calibrate()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.admin1 = new rp02.Admin();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// admin1
			// 
			this.admin1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.admin1.Name = "admin1";
			this.admin1.Progress += new common.eProgress(this.admin1_Progress);
			// 
			// progressBar1
			// 
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(320, 12);
			// 
			// Calibrate
			// 
			this.ClientSize = new System.Drawing.Size(320, 440);
			this.Controls.Add(this.admin1);
			this.Controls.Add(this.progressBar1);
			this.Name = "Calibrate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Калибровка";
			this.Shown += new System.EventHandler(this.Calibrate_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Calibrate_FormClosed);
			this.ResumeLayout(false);
		}
		#endregion

		private void Calibrate_Shown(object sender, System.EventArgs e)
		{
			admin1.Start();
		}

		private void Calibrate_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			admin1.Stop();
		}

		/// <summary>
		/// Progress can arrive off the UI thread, so the bar is updated through BeginInvoke. Value
		/// is capped at Maximum because a larger value would throw.
		/// </summary>
		private void admin1_Progress(object sender, int Maximum, int Value)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				progressBar1.Maximum = Maximum;
				progressBar1.Value = Math.Min(Value, Maximum);
			}));
		}
	}
}
