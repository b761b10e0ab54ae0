/*
 * Dialog listing eight fixed range presets, each made of four MHz boundaries. The caller reads the
 * public comboBox1 selection after OK; until the caller sets one, nothing is selected.
 */
using System;
using System.Windows.Forms;

namespace R43_02
{
	/// <summary>
	/// Выбор диапазона рабочих частот (номера пунктов - варианты Form1.mbChange_ItemClick)
	/// </summary>
	public class diap : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public diap()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 18);
			this.label1.Text = "Диапазон и поддиапазоны, МГц:";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] {
														   "145 - 149 - 165 - 174 (по умолчанию)",
														   "145 - 150 - 150 - 158",
														   "145 - 150 - 158 - 166",
														   "145 - 150 - 166 - 175",
														   "150 - 158 - 158 - 166",
														   "150 - 158 - 166 - 175",
														   "158 - 166 - 166 - 175",
														   "145 - 158 - 158 - 175"});
			this.comboBox1.Location = new System.Drawing.Point(12, 34);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(336, 21);
			this.comboBox1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(192, 68);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(273, 68);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Отмена";
			// 
			// diap
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(360, 102);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "diap";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Изменить диапазон";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
