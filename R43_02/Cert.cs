/*
 * Dialog for picking a personal signature key and viewing public keys, both read from stn, which
 * must be set before the form loads. The combo box puts a no-signature entry first, so entry N
 * maps to PrivateKeys[N-1]. The key field follows the selection, and the caller reads it after OK.
 */
using System;
using System.Windows.Forms;

namespace R43_02
{
	/// <summary>
	/// Сертификаты: выбор личной подписи и список открытых ключей
	/// </summary>
	public class Cert : System.Windows.Forms.Form
	{
		/// <summary>Настройки, откуда берутся ключи</summary>
		public Form1.Settings stn;
		/// <summary>Выбранная личная подпись (Name "" - без подписи)</summary>
		public Form1.Key key;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public Cert()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(376, 18);
			this.label1.Text = "Личная подпись:";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(12, 32);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(376, 21);
			this.comboBox1.TabIndex = 0;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(376, 18);
			this.label2.Text = "Открытые ключи:";
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(12, 84);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(376, 121);
			this.listBox1.TabIndex = 1;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(232, 214);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(313, 214);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Отмена";
			// 
			// Cert
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(400, 248);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Cert";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Сертификаты";
			this.Load += new System.EventHandler(this.Cert_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private static string Describe(Form1.Key k)
		{
			// For NumKey 3, Name "A", an empty Owner and D set, this gives "№3 A, калибровка".
			return "№" + k.NumKey.ToString() + " " + k.Name + (k.Owner != "" ? " (" + k.Owner + ")" : "") + (k.D ? ", калибровка" : "");
		}

		private void Cert_Load(object sender, System.EventArgs e)
		{
			key = stn.PrivateKey;
			comboBox1.Items.Add("Без личной подписи");
			int sel = 0;
			foreach (Form1.Key k in stn.PrivateKeys)
			{
				comboBox1.Items.Add(Describe(k));
				// The current key is matched by File and Name. With no match, entry 0 stays
				// selected.
				if (k.File == stn.PrivateKey.File && k.Name == stn.PrivateKey.Name)
				{
					sel = comboBox1.Items.Count - 1;
				}
			}
			// Setting the index raises SelectedIndexChanged, which replaces key with the chosen
			// entry or an empty Key.
			comboBox1.SelectedIndex = sel;
			foreach (Form1.Key k in stn.PublicKeys)
			{
				listBox1.Items.Add(Describe(k));
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			key = comboBox1.SelectedIndex > 0 ? (Form1.Key)stn.PrivateKeys[comboBox1.SelectedIndex - 1] : new Form1.Key();
		}
	}
}
