/*
 * Tests that a freshly started form shows the saved settings. It also tests that the terminal
 * configuration dialog stores its choices only when confirmed with OK. Settings are written before
 * StartProgram so the form reads them while loading.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using AVR_Terminal.Properties;
using Xunit;
using static AVR_Terminal.Tests.Helpers;

namespace AVR_Terminal.Tests
{
	public class StartTests : IDisposable
	{
		private MainForm form;

		public void Dispose()
		{
			form.Close();
		}

		[Fact]
		public void StartShowsSavedSettings()
		{
			Settings.Default.Baud = 19200;
			Settings.Default.ConnectMode = "Hex";
			Settings.Default.ServerPort = 2324;
			form = StartProgram();

			Assert.Equal("19200", Get<ToolStripComboBox>(form, "toolBaud").Text);
			Assert.Equal(19200, Settings.Default.Baud);
			// The configured serial port must be both listed and selected in the port box.
			Assert.Contains(Port, Get<ToolStripComboBox>(form, "comboCOMPort").Items.Cast<string>());
			Assert.Equal(Port, Get<ToolStripComboBox>(form, "comboCOMPort").Text);
			Assert.True(Get<ToolStripButton>(form, "toolConnectButton").Enabled);
			Assert.Equal("DejaVu Sans Mono", Get<RichTextBox>(form, "rtextDisplay").Font.Name);
			Assert.Equal("Hex", Get<ToolStripStatusLabel>(form, "statusLabelMode").Text);
			Assert.Equal("2324", Get<ToolStripTextBox>(form, "toolPort").Text);
		}

		[Fact]
		public void ConfigureTerminalStoresChoicesOnOkOnly()
		{
			Settings.Default.SerialDataBits = 8;
			Settings.Default.SerialParity = Parity.None;
			Settings.Default.SerialStopBits = StopBits.One;
			Settings.Default.BackgroundColor = Color.Black;
			form = StartProgram();
			ToolStripButton configure = Get<ToolStripButton>(form, "toolConfigureButton");

			// Registered before the click; the assertions after the click rely on the dialog
			// having been answered and closed by then.
			Answer<ConfigTerminal>(dialog => {
				// The dialog opens on the saved data bits.
				Assert.Equal(8, dialog.numDataBit.Value);
				dialog.numDataBit.Value = 7;
				dialog.comboParity.SelectedItem = Parity.Even;
				dialog.comboStopBit.SelectedItem = StopBits.Two;
				// Setting the buttons' BackColor takes the place of picking colors in a color
				// dialog.
				Get<Button>(dialog, "buttonBackColor").BackColor = Color.Navy;
				Get<Button>(dialog, "buttonFontColor").BackColor = Color.Yellow;
				Get<Button>(dialog, "buttonOK").PerformClick();
			});
			configure.PerformClick();

			Assert.Equal(7, Settings.Default.SerialDataBits);
			Assert.Equal(Parity.Even, Settings.Default.SerialParity);
			Assert.Equal(StopBits.Two, Settings.Default.SerialStopBits);
			Assert.Equal(Color.Navy, Get<RichTextBox>(form, "rtextDisplay").BackColor);
			Assert.Equal(Color.Yellow, Settings.Default.FontColor);

			Answer<ConfigTerminal>(dialog => {
				dialog.numDataBit.Value = 5;
				Get<Button>(dialog, "buttonBackColor").BackColor = Color.Red;
				Get<Button>(dialog, "buttonCancel").PerformClick();
			});
			configure.PerformClick();

			// Cancel must keep the data bits and background color stored by the earlier OK.
			Assert.Equal(7, Settings.Default.SerialDataBits);
			Assert.Equal(Color.Navy, Settings.Default.BackgroundColor);
		}
	}
}
