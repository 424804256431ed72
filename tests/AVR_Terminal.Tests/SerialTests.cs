/*
 * Tests the serial side of the form: choosing port and baud, connecting with the saved line
 * settings, sending typed lines, and showing received bytes as text, hex or binary. Each test
 * writes the settings it needs and then starts a fresh form. Bytes from the AVR side go in through
 * AvrSends, and what the program writes is read back with AvrReceives.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AVR_Terminal.Properties;
using Xunit;
using static AVR_Terminal.Tests.Helpers;

namespace AVR_Terminal.Tests
{
	public class SerialTests : IDisposable
	{
		/// <summary>
		/// Assigned inside each test, because settings must be written before StartProgram; Dispose
		/// closes whichever form was started.
		/// </summary>
		private MainForm form;

		public void Dispose()
		{
			form.Close();
		}

		[Fact]
		public void ChoosingPortAndBaudSetsSerialPortAndSettings()
		{
			form = StartProgram();

			Get<ToolStripComboBox>(form, "comboCOMPort").Text = "/dev/ttyS0";
			Get<ToolStripComboBox>(form, "toolBaud").SelectedIndex = Program.baudRates.Count - 1;

			Assert.Equal("/dev/ttyS0", Settings.Default.ComPort);
			Assert.Equal("/dev/ttyS0", SerialPortOf().PortName);
			Assert.Equal(115200, Settings.Default.Baud);
			Assert.Equal(115200, SerialPortOf().BaudRate);
		}

		[Fact]
		public void ConnectOpensPortWithSettingsAndDisconnectClosesIt()
		{
			Settings.Default.Baud = 4800;
			Settings.Default.SerialStopBits = StopBits.Two;
			form = StartProgram();
			// Parity changes after the form starts, so the opened port must take the settings at
			// connect time.
			Settings.Default.SerialParity = Parity.Space;

			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();

			SerialPort port = SerialPortOf();
			Assert.True(port.IsOpen);
			Assert.Equal(new object[] { 4800, Parity.Space, StopBits.Two }, new object[] { port.BaudRate, port.Parity, port.StopBits });
			Assert.Equal("Connected @ 4800", Get<ToolStripStatusLabel>(form, "statusLabelMain").Text);
			Assert.Equal("AVR", Get<ToolStripStatusLabel>(form, "statusLabelConnected").Text);
			Assert.False(Get<ToolStripButton>(form, "toolConnectButton").Enabled);
			Assert.False(Get<ToolStripComboBox>(form, "comboCOMPort").Enabled);

			Get<ToolStripMenuItem>(form, "disconnectToolStripMenuItem").PerformClick();

			Assert.False(port.IsOpen);
			Assert.Equal("PC", Get<ToolStripStatusLabel>(form, "statusLabelConnected").Text);
			Assert.True(Get<ToolStripButton>(form, "toolConnectButton").Enabled);
			Assert.True(Get<ToolStripComboBox>(form, "toolBaud").Enabled);

			// no port chosen in the settings
			Settings.Default.ComPort = "NA";
			// A port of "NA" must raise an error box instead of an open attempt; Answer captures
			// the box's text and closes it.
			string message = null;
			Answer<Form>(box => { message = Get<string>(box, "msgbox_text"); box.Close(); });
			Get<ToolStripMenuItem>(form, "connectToolStripMenuItem").PerformClick();
			Assert.Equal("Bad COM port settings", message);
			Assert.False(port.IsOpen);

			// a port that is not there
			Settings.Default.ComPort = "/dev/ttyUSB9";
			Answer<Form>(box => { message = Get<string>(box, "msgbox_text"); box.Close(); });
			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();
			Assert.StartsWith("Problem opening serial port: ", message);
			Assert.Equal("Not connected...", Get<ToolStripStatusLabel>(form, "statusLabelMain").Text);
			Assert.True(Get<ToolStripButton>(form, "toolConnectButton").Enabled);
		}

		[Fact]
		public void EnterEchoesLineWithPromptAndWritesItToPort()
		{
			Settings.Default.User = "me";
			Settings.Default.MCU = "atmega";
			form = StartProgram();
			TextBox input = Get<TextBox>(form, "textInput");
			// OnKeyPress is protected, so it is invoked through reflection to deliver Enter as a
			// typed character.
			MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();

			input.Text = "led on";
			keyPress.Invoke(input, new object[] { new KeyPressEventArgs('\r') });

			// The echo is user@MCU, then " $> " and the line, built from the settings set above.
			Assert.Equal("me@atmega $> led on\n", Terminal(form));
			Assert.Equal("led on", AvrReceives(6));
			Assert.Equal("", input.Text);

			// port closed: nothing is sent or echoed
			Get<ToolStripButton>(form, "toolDisconnectButton").PerformClick();
			input.Text = "led off";
			keyPress.Invoke(input, new object[] { new KeyPressEventArgs('\r') });
			// After disconnect the terminal text stays the same, yet the input box is still
			// cleared.
			Assert.Equal("me@atmega $> led on\n", Terminal(form));
			Assert.Equal("", input.Text);
		}

		[Fact]
		public void TextFromAvrAppearsInTerminal()
		{
			Settings.Default.ConnectMode = "Text";
			form = StartProgram();
			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();

			AvrSends(Encoding.ASCII.GetBytes("temp=21\r\n"));

			Assert.Contains("temp=21", Terminal(form));
		}

		[Fact]
		public void SavedAndChosenModesShowBytesAsHexOrBinary()
		{
			Settings.Default.ConnectMode = "Hex";
			form = StartProgram();
			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();

			AvrSends(0x41, 0xFE);
			// Hex mode writes each byte as two lower-case digits and a space: 0x41 then 0xFE gives
			// "41 fe ".
			Assert.Equal("41 fe ", Terminal(form));

			Get<ToolStripMenuItem>(form, "toolConnectBinary").PerformClick();
			Assert.Equal("Binary", Settings.Default.ConnectMode);
			AvrSends(0x41, 0x05);
			// Binary mode writes eight digits and a space per byte, so 0x05 becomes 00000101. The
			// output is appended after the hex text already shown, and the menu choice is also
			// saved.
			Assert.Equal("41 fe 01000001 00000101 ", Terminal(form));
		}
	}
}
