/*
 * Options dialog with two public check boxes that the caller sets before showing and reads back
 * after OK. Esc or Отмена returns Cancel.
 */
using System;
using System.Windows.Forms;

namespace R43_02
{
	/// <summary>
	/// Параметры программы
	/// </summary>
	public class Param : System.Windows.Forms.Form
	{
		public System.Windows.Forms.CheckBox checkEdit1;
		public System.Windows.Forms.CheckBox checkEdit2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public Param()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.checkEdit1 = new System.Windows.Forms.CheckBox();
			this.checkEdit2 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// checkEdit1
			// 
			this.checkEdit1.Location = new System.Drawing.Point(12, 12);
			this.checkEdit1.Name = "checkEdit1";
			this.checkEdit1.Size = new System.Drawing.Size(336, 20);
			this.checkEdit1.TabIndex = 0;
			this.checkEdit1.Text = "При запуске открывать последний файл";
			// 
			// checkEdit2
			// 
			this.checkEdit2.Location = new System.Drawing.Point(12, 38);
			this.checkEdit2.Name = "checkEdit2";
			this.checkEdit2.Size = new System.Drawing.Size(336, 20);
			this.checkEdit2.TabIndex = 1;
			this.checkEdit2.Text = "Получать сертификаты автоматически";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(192, 70);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(273, 70);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Отмена";
			// 
			// Param
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(360, 104);
			this.Controls.Add(this.checkEdit1);
			this.Controls.Add(this.checkEdit2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Param";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Параметры";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
