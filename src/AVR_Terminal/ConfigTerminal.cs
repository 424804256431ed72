/*
 * Shows a fixed-size modal dialog that loads the saved serial framing and terminal colours into
 * its controls and lets the user pick colours through one shared colour picker. On OK it writes
 * only the two colours back to the settings, while the data bits, parity and stop bits stay in the
 * public controls.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using AVR_Terminal.Properties;

namespace AVR_Terminal
{
	/// <summary>
	/// Dialog to configure the serial line and the terminal colours
	/// </summary>
	public class ConfigTerminal : System.Windows.Forms.Form
	{
		// Designer controls
		public System.Windows.Forms.NumericUpDown numDataBit;
		public System.Windows.Forms.ComboBox comboParity;
		public System.Windows.Forms.ComboBox comboStopBit;
		private System.Windows.Forms.Button buttonBackColor;
		private System.Windows.Forms.Button buttonFontColor;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ColorDialog colorDialog1;

		public ConfigTerminal()
		{
			// Must run first, since the controls set below are created there; a stored data-bit
			// count outside 5 to 8 would make the NumericUpDown throw.
			InitializeComponent();

			// current settings
			numDataBit.Value = Settings.Default.SerialDataBits;
			comboParity.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space });
			comboParity.SelectedItem = Settings.Default.SerialParity;
			comboStopBit.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
			comboStopBit.SelectedItem = Settings.Default.SerialStopBits;
			buttonBackColor.BackColor = Settings.Default.BackgroundColor;
			buttonFontColor.BackColor = Settings.Default.FontColor;
		}

		private void InitializeComponent()
		{
			this.numDataBit = new System.Windows.Forms.NumericUpDown();
			this.comboParity = new System.Windows.Forms.ComboBox();
			this.comboStopBit = new System.Windows.Forms.ComboBox();
			this.buttonBackColor = new System.Windows.Forms.Button();
			this.buttonFontColor = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.SuspendLayout();

			this.Controls.Add(NewLabel("Data bits", 12));
			this.numDataBit.Location = new System.Drawing.Point(110, 12);
			this.numDataBit.Minimum = 5;
			this.numDataBit.Maximum = 8;
			this.numDataBit.Name = "numDataBit";
			this.Controls.Add(NewLabel("Parity", 42));
			this.comboParity.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboParity.Location = new System.Drawing.Point(110, 42);
			this.comboParity.Name = "comboParity";
			this.Controls.Add(NewLabel("Stop bits", 72));
			this.comboStopBit.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboStopBit.Location = new System.Drawing.Point(110, 72);
			this.comboStopBit.Name = "comboStopBit";
			this.Controls.Add(NewLabel("Background", 102));
			this.buttonBackColor.Location = new System.Drawing.Point(110, 102);
			this.buttonBackColor.Name = "buttonBackColor";
			this.buttonBackColor.Click += new System.EventHandler(this.buttonColor_Click);
			this.Controls.Add(NewLabel("Font colour", 132));
			this.buttonFontColor.Location = new System.Drawing.Point(110, 132);
			this.buttonFontColor.Name = "buttonFontColor";
			this.buttonFontColor.Click += new System.EventHandler(this.buttonColor_Click);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(30, 172);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(130, 172);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			// 
			// ConfigTerminal
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(240, 210);
			this.Controls.AddRange(new Control[] {
				this.numDataBit, this.comboParity, this.comboStopBit,
				this.buttonBackColor, this.buttonFontColor, this.buttonOK, this.buttonCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigTerminal";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Configure Terminal";
			this.ResumeLayout(false);
		}

		private static Label NewLabel(string text, int y)
		{
			Label label = new Label();
			// The 3-pixel drop lines the label text up with the control at the same y.
			label.Location = new System.Drawing.Point(12, y + 3);
			label.Size = new System.Drawing.Size(95, 20);
			label.Text = text;
			return label;
		}

		#region Event Handlers
		/// <summary>
		/// Shared by both colour buttons: each button's BackColor is the colour it holds, and
		/// cancelling the picker leaves it unchanged.
		/// </summary>
		private void buttonColor_Click(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			colorDialog1.Color = button.BackColor;
			if(colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				button.BackColor = colorDialog1.Color;
			}
		}

		/// <summary>
		/// Runs before the dialog closes with OK; Settings.Save is not called here.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			Settings.Default.BackgroundColor = buttonBackColor.BackColor;
			Settings.Default.FontColor = buttonFontColor.BackColor;
		}
		#endregion
	}
}
